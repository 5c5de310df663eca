using System;
using System.Collections.Generic;
using CIG.Extensions;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

namespace CIG
{
    public sealed class AdColonyVideoAdsProvider : LanvoRix.Singleton<AdColonyVideoAdsProvider>, IAdProvider
    {
        const string AndroidAppId = "ADCOLONY_ANDROID_APP_ID";
        const string AndroidZoneId = "ADCOLONY_ANDROID_ZONE_ID";
        const string iOSAppId = "ADCOLONY_IOS_APP_ID";
        const string iOSZoneId = "ADCOLONY_IOS_ZONE_ID";
        const string AmazonAppId = "ADCOLONY_AMAZON_APP_ID";
        const string AmazonZoneId = "ADCOLONY_AMAZON_ZONE_ID";

        const float MaxBackOffSeconds = 120f;
        AdProviderState _providerState = AdProviderState.None;
        AdState _adState = AdState.None;
        Action<bool, bool> _callback;
        AdColony.InterstitialAd _requestedAd;
        float _backOffSeconds = 0;

        AdProviderMonoBehaviour _providerMonoBehaviour;

        #region Availability

        public event AdAvailabilityChangedEventHandler AvailabilityChangedEvent;
        void FireAvailabilityChangedEvent()
        {
            if (AvailabilityChangedEvent != null)
            {
                AvailabilityChangedEvent(this);
            }
        }

        #endregion

        #region Instance

        public AdColonyVideoAdsProvider()
        {
            GameObject gameObject = new GameObject();
            GameObject.DontDestroyOnLoad(gameObject);
            gameObject.name = "AdColonyVideoAdsProvider";
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            _providerMonoBehaviour = gameObject.AddComponent<AdProviderMonoBehaviour>();
        }

        #endregion

        #region ICacheObject

        public void StartCaching()
        {
            switch (_providerState)
            {
                case AdProviderState.None:
                    _providerState = AdProviderState.Initializing;

                    AdColony.Ads.OnConfigurationCompleted += OnConfigurationCompleted;
                    AdColony.Ads.OnRequestInterstitial += OnInterstitialRequested;
                    AdColony.Ads.OnRequestInterstitialFailedWithZone += OnInterstitialRequestFailed;
                    AdColony.Ads.OnExpiring += OnAdExpired;
                    AdColony.Ads.OnClosed += OnAdClosed;

                    AdColony.Ads.Configure(AppId, null, ZoneId);
                    break;

                case AdProviderState.Initialized:
                    switch (_adState)
                    {
                        case AdState.None:
                            if (CIGWebService.IsAvailable)
                            {
                                RequestAd();
                            }
                            else
                            {
                                TrySchedulingDelayedCachingRoutine(applyBackOff: false);
                            }
                            break;
                    }
                    break;
            }
        }

        public bool ShowAd(Action<bool, bool> callback)
        {
            if (IsReady)
            {
                _callback = callback;
                _adState = AdState.Showing;

                Analytics.ScreenView("video_adcolony");
                AdColony.Ads.ShowAd(_requestedAd);

                FireAvailabilityChangedEvent();
                return true;
            }
            return false;
        }

        public bool IsReady
        {
            get
            {
                return _providerState == AdProviderState.Initialized &&
                       _adState == AdState.Available &&
                       _requestedAd != null &&
                       !_requestedAd.Expired;
            }
        }

        public AdType AdType { get { return AdType.Video; } }
        public AdProviderType AdProviderType { get { return AdProviderType.AdColony; } }

        #endregion

        #region Caching

        void RequestAd()
        {
            switch (_adState)
            {
                case AdState.None:
                    _adState = AdState.Requesting;
                    AdColony.Ads.RequestInterstitialAd(ZoneId);
                    break;
            }
        }

        void TrySchedulingDelayedCachingRoutine(bool applyBackOff)
        {
            if (_providerMonoBehaviour.IsInvoking(StartCaching))
            {
                return;
            }

            float delaySeconds = 5;
            if (applyBackOff)
            {
                _backOffSeconds = Mathf.Min(_backOffSeconds + 5, MaxBackOffSeconds);
                delaySeconds += _backOffSeconds;
            }

            _providerMonoBehaviour.InvokeOnMainThread(StartCaching, delaySeconds);
            Debug.LogWarningFormat("[AdColonyVideoAdsProvider] Ad Failed To Load. Retrying in {0} seconds", delaySeconds);
        }

        #endregion

        #region AdColony

        private void OnConfigurationCompleted(List<AdColony.Zone> obj)
        {
            AdColony.Ads.OnConfigurationCompleted -= OnConfigurationCompleted;
            _providerState = AdProviderState.Initialized;
            StartCaching();
        }

        private void OnInterstitialRequested(AdColony.InterstitialAd ad)
        {
            _requestedAd = ad;
            _backOffSeconds = 0;

            _adState = AdState.Available;
            FireAvailabilityChangedEvent();
        }

        private void OnInterstitialRequestFailed(string zoneId)
        {
            _adState = AdState.None;
            FireAvailabilityChangedEvent();

            TrySchedulingDelayedCachingRoutine(applyBackOff: true);
        }

        private void OnAdClosed(AdColony.InterstitialAd ad)
        {
            var callback = _callback;

            _adState = AdState.None;
            _requestedAd = null;
            _callback = null;

            if (callback != null)
            {
                callback(true, false);
            }

            FireAvailabilityChangedEvent();
            StartCaching();
        }

        private void OnAdExpired(AdColony.InterstitialAd ad)
        {
            _adState = AdState.None;
            _requestedAd = null;

            FireAvailabilityChangedEvent();
            StartCaching();
        }

        string AppId
        {
            get
            {
#if UNITY_ANDROID
                return AdColonyVideoAdsProvider.AndroidAppId;
#elif UNITY_IOS
                return AdColonyVideoAdsProvider.iOSAppId;
#else
                return AdColonyVideoAdsProvider.AmazonAppId;
#endif
            }
        }

        string ZoneId
        {
            get
            {
#if UNITY_ANDROID
                return AdColonyVideoAdsProvider.AndroidZoneId;
#elif UNITY_IOS
                return AdColonyVideoAdsProvider.iOSZoneId;
#else
                return AdColonyVideoAdsProvider.AmazonZoneId;
#endif
            }
        }

        #endregion
    }
}
