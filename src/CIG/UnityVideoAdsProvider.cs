using System;
using CIG.Extensions;
using IXBERO.Core;
using UnityEngine;

namespace CIG
{
    public sealed class UnityVideoAdsProvider : LanvoRix.Singleton<UnityVideoAdsProvider>, IAdProvider
    {
        const string AndroidAdsId = "UNITY_ADS_ANDROID_GAME_ID";
        const string iOSAdsId = "UNITY_ADS_IOS_GAME_ID";

        const float TimeBetweenAvailabilityCheckingInSeconds = 30;
        AdProviderState _providerState = AdProviderState.None;
        AdState _adState = AdState.None;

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

        public UnityVideoAdsProvider()
        {
            GameObject gameObject = new GameObject();
            GameObject.DontDestroyOnLoad(gameObject);
            gameObject.name = "UnityVideoAdsProvider";
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            _providerMonoBehaviour = gameObject.AddComponent<AdProviderMonoBehaviour>();
        }

        #endregion

        #region Public Methods

        public void StartCaching()
        {
            switch (_providerState)
            {
                case AdProviderState.None:
                    _providerState = AdProviderState.Initializing;
                    UnityEngine.Advertisements.Advertisement.Initialize(AdsId);
                    _providerState = AdProviderState.Initialized;
                    StartCaching();
                    break;

                case AdProviderState.Initialized:
                    switch (_adState)
                    {
                        case AdState.None:
                        case AdState.Requesting:
                            if (UnityEngine.Advertisements.Advertisement.IsReady())
                            {
                                _adState = AdState.Available;
                                FireAvailabilityChangedEvent();
                            }
                            else
                            {
                                WaitForAdToLoad();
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
                Analytics.ScreenView("video_unityads");
                _adState = AdState.Showing;

                var showOptions = new UnityEngine.Advertisements.ShowOptions
                {
                    resultCallback = (result) =>
                    {
                        _adState = AdState.None;

                        if (callback != null)
                        {
                            callback(result == UnityEngine.Advertisements.ShowResult.Finished, false);
                        }

                        FireAvailabilityChangedEvent();
                        StartCaching();
                    }
                };

                UnityEngine.Advertisements.Advertisement.Show(showOptions);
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
                       UnityEngine.Advertisements.Advertisement.IsReady();
            }
        }

        public AdType AdType { get { return AdType.Video; } }
        public AdProviderType AdProviderType { get { return AdProviderType.Unity; } }

        #endregion

        #region Caching

        void WaitForAdToLoad()
        {
            if (_providerMonoBehaviour.IsInvoking(StartCaching))
            {
                return;
            }

            _adState = AdState.Requesting;
            _providerMonoBehaviour.InvokeOnMainThread(StartCaching, TimeBetweenAvailabilityCheckingInSeconds);
        }

        #endregion

        #region Constants

        string AdsId
        {
            get
            {
#if UNITY_IOS
                return UnityVideoAdsProvider.iOSAdsId;
#else
                return UnityVideoAdsProvider.AndroidAdsId;
#endif
            }
        }

        #endregion
    }
}
