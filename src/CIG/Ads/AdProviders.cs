/*
 * Defines the ad provider contract and two ways of reaching providers. AdProviderPool is a
 * singleton component. When it is the valid instance it registers the Unity video provider, starts
 * caching on its providers in Start, and turns each provider's availability change into an event
 * that carries only the provider's type. AdWaterfall holds an ordered list of provider types and
 * looks them up through the pool on every call, so a type with no registered provider, or a
 * missing pool, is skipped rather than failing.
 */
using System;
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

namespace CIG
{
    public enum AdProviderState
    {
        None,
        Initializing,
        Initialized
    }

    public enum AdState
    {
        None,
        Requesting,
        Available,
        Showing
    }

    public enum AdType
    {
        Video
    }

    public enum AdProviderType
    {
        Unity
    }

    public delegate void AdAvailabilityChangedEventHandler(IAdProvider provider);

    /// <summary>
    /// An ad network: it caches ads, tells when one is ready and shows it.
    /// </summary>
    public interface IAdProvider
    {
        event AdAvailabilityChangedEventHandler AvailabilityChangedEvent;

        void StartCaching();
        bool ShowAd(Action<bool, bool> callback);
        bool IsReady { get; }
        AdType AdType { get; }
        AdProviderType AdProviderType { get; }
    }

    /// <summary>
    /// The frames that a provider's delayed calls run in.
    /// </summary>
    public class AdProviderMonoBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// Holds the platform's ad providers, starts their caching, and tells when the availability of
    /// any of them changes.
    /// </summary>
    public sealed class AdProviderPool : SingletonMonobehaviour<AdProviderPool>
    {
        public delegate void ProviderAvailabilityChangedEventHandler(AdProviderType providerType);

        public event ProviderAvailabilityChangedEventHandler AdAvailabilityChangedEvent;

        private readonly List<IAdProvider> _providers = new List<IAdProvider>();

        protected override void Awake()
        {
            base.Awake();
            // Only the instance that the singleton base accepts registers providers. A duplicate
            // keeps an empty list, so its Start and OnDestroy do nothing with providers.
            if (_isValidNewInstance)
            {
                _providers.Add(UnityVideoAdsProvider.Instance);
                foreach (IAdProvider provider in _providers)
                {
                    provider.AvailabilityChangedEvent += OnAvailabilityChanged;
                }
            }
        }

        /// <summary>
        /// Caching starts in Start, a step after the providers were registered in Awake.
        /// </summary>
        private void Start()
        {
            foreach (IAdProvider provider in _providers)
            {
                provider.StartCaching();
            }
        }

        protected override void OnDestroy()
        {
            // Handlers are removed before the base cleanup, so a provider that outlives the pool
            // no longer calls into it.
            foreach (IAdProvider provider in _providers)
            {
                provider.AvailabilityChangedEvent -= OnAvailabilityChanged;
            }
            base.OnDestroy();
        }

        public IAdProvider GetProvider(AdProviderType providerType)
        {
            // Returns the first registered provider of that type, or null when there is none.
            return _providers.Find(provider => provider.AdProviderType == providerType);
        }

        private void OnAvailabilityChanged(IAdProvider provider)
        {
            FireAdAvailabilityChangedEvent(provider.AdProviderType);
        }

        private void FireAdAvailabilityChangedEvent(AdProviderType providerType)
        {
            // With no subscribers the change is dropped.
            if (AdAvailabilityChangedEvent != null)
            {
                AdAvailabilityChangedEvent(providerType);
            }
        }
    }

    /// <summary>
    /// Providers in order of preference: an ad comes from the first one that has one ready.
    /// </summary>
    public class AdWaterfall
    {
        private readonly AdProviderType[] _providerTypes;

        public AdWaterfall(AdProviderType[] providerTypes)
        {
            _providerTypes = providerTypes;
        }

        public bool HasAdProvider
        {
            get { return Providers.Count > 0; }
        }

        public bool IsReady
        {
            get { return Providers.Exists(provider => provider.IsReady); }
        }

        public bool ContainsAdProvider(AdProviderType providerType)
        {
            // Checks only the configured types, not whether the pool has a provider for one.
            return Array.IndexOf(_providerTypes, providerType) >= 0;
        }

        public bool ShowAd(Action<bool, bool> callback)
        {
            // Takes the earliest ready provider in the configured order. When none is ready, false
            // is returned and the callback is not passed on.
            IAdProvider provider = Providers.Find(p => p.IsReady);
            return provider != null && provider.ShowAd(callback);
        }

        private List<IAdProvider> Providers
        {
            get
            {
                // Built fresh on each read. With no pool the list is empty, so HasAdProvider and
                // IsReady are false and ShowAd returns false.
                var providers = new List<IAdProvider>();
                if (AdProviderPool.IsAvailable)
                {
                    foreach (AdProviderType providerType in _providerTypes)
                    {
                        IAdProvider provider = AdProviderPool.Instance.GetProvider(providerType);
                        if (provider != null)
                        {
                            providers.Add(provider);
                        }
                    }
                }
                return providers;
            }
        }
    }
}
