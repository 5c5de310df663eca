/*
 * Decides when a second rewarded video may be shown and plays it through an ad waterfall holding
 * only the Unity provider. Saved state (unlock start, watch timestamps, player eligibility) is
 * restored first; OnDeserialized then subscribes to the web service pull and to provider
 * availability changes. Each pull reads the server limits and computes _unlockTime, and IsReady
 * combines pull completion, player eligibility, a zero cooldown and waterfall readiness. After a
 * watch, the timestamp is saved and OnValidateVideoAvailability is rescheduled through
 * ActionInvoker until the video becomes ready, then AvailabilityChangedEvent tells listeners.
 */
using System;
using System.Collections.Generic;
using CIG.Extensions;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

namespace CIG
{
    /// <summary>
    /// The required Serializing component persists state; _serializing.Serialize() is called after
    /// every change to the saved fields.
    /// </summary>
    [RequireComponent(typeof(Serializing))]
    public sealed class VideoAds2Manager : SingletonMonobehaviour<VideoAds2Manager>
    {
        /// <summary>
        /// Saved as an int under Video2AvailableToPlayerKey, so reordering these members would
        /// change how existing saves load.
        /// </summary>
        public enum Video2AvailabilityState
        {
            WaitingForAvailability, // = 0
            Available, // = 1
            UnAvailable, // = 2
        }

        public delegate void AvailabilityChangedEventHandler();
        public event AvailabilityChangedEventHandler AvailabilityChangedEvent;
        private void FireAvailabilityChangedEvent()
        {
            if (AvailabilityChangedEvent != null)
            {
                AvailabilityChangedEvent();
            }
        }

        #region ServerKeys

        /// <summary>
        /// The four "video2_rewards" keys are server property names read in OnPullRequestCompleted.
        /// </summary>
        private const string UnlockSecondsServerKey = "video2_rewards_unlock_seconds";
        private const string TimeoutSecondsServerKey = "video2_rewards_timeout_seconds";
        private const string TimespanHoursServerKey = "video2_rewards_timespan_hours";
        private const string TimespanMaxVideosServerKey = "video2_rewards_max";
        /// <summary>
        /// These three are keys in the local save dictionary, not server properties.
        /// </summary>
        private const string UnlockStartTimeKey = "UnlockStartTime";
        private const string WatchedVideoTimestampsKey = "WatchedVideoTimestamps";
        private const string Video2AvailableToPlayerKey = "Video2AvailableToPlayer";
        private const string IsPayingUserServerKey = "is_paying_user";

        #endregion

        /// <summary>
        /// Lower bound on the retry delay whenever the video is not ready, so polling never runs
        /// more often than every 30 seconds.
        /// </summary>
        const float ProviderAvailabilityValidationDelayInSeconds = 30f;
        /// <summary>
        /// A new player becomes eligible once 100 hours have passed since
        /// CIGGameStats.FirstDateTimePlayed.
        /// </summary>
        const double MinimumTimeSinceFirstStartupInHours = 100;
        /// <summary>
        /// Installs whose InstallBuild is at or above this number count as new players.
        /// </summary>
        const int MinimumBuildNumber = 20180;

        #region Variables (Serialized)

        [SerializeField] Serializing _serializing;
        /// <summary>
        /// These four are filled only by OnPullRequestCompleted; before that
        /// RemainingSecondsUntilNextVideo returns float.MaxValue, so their defaults are never used.
        /// </summary>
        int _unlockSeconds;
        double _videoTimeoutSeconds;
        TimeSpan _watchedVideoTimespan;
        int _maxWatchedVideosPerTimespan;

        /// <summary>
        /// _unlockTime is this plus _unlockSeconds; for example a start of 12:00:00 with 10 unlock
        /// seconds gives 12:00:10.
        /// </summary>
        DateTime _unlockStartTime;
        /// <summary>
        /// Oldest first, because new entries are appended with DateTime.UtcNow; the timeout checks
        /// read the last and the first entry.
        /// </summary>
        List<DateTime> _watchedVideoTimestamps;

        #endregion

        #region Variables (Non-Serialized)

        bool _pullRequestCompleted;
        AdWaterfall _adWaterfall;
        DateTime _unlockTime;
        bool _isNewPlayer;
        bool _isPayer;
        DateTime _firstDateTimePlayed;
        Video2AvailabilityState _availabilityState;

        #endregion

        #region ICachedObject

        protected override void Awake()
        {
            base.Awake();

            if (_isValidNewInstance)
            {
                // The waterfall is only built for the instance that passed the singleton check.
                _adWaterfall = new AdWaterfall(new[] { AdProviderType.Unity });
            }

            // Update Player Bools
            _isNewPlayer = InstallVersion.InstallBuild >= MinimumBuildNumber;
            _firstDateTimePlayed = CIGGameStats.Instance.FirstDateTimePlayed;
        }

        protected override void OnDestroy()
        {
            // The IsAvailable checks ensure unsubscribing only happens while those services still
            // exist.
            if (CIGWebService.IsAvailable)
            {
                CIGWebService.Instance.PullRequestCompleted -= OnPullRequestCompleted;
            }

            if (AdProviderPool.IsAvailable)
            {
                AdProviderPool.Instance.AdAvailabilityChangedEvent -= OnAdAvailabilityChangedEvent;
            }

            // Cancels any pending validation so it cannot fire on a destroyed manager.
            ActionInvoker.CancelInvoke(this, OnValidateVideoAvailability);
            base.OnDestroy();
        }

        #endregion

        #region Public

        public bool ShowAd(Action<bool, bool> callback)
        {
            if (!IsReady)
            {
                return false;
            }

            // The caller's callback is wrapped so the watch is recorded and the next validation
            // scheduled before the caller hears the result.
            return _adWaterfall.ShowAd((success, clicked) =>
            {
                OnVideoWatched(success, clicked, callback);
            });
        }

        public bool IsReady
        {
            get
            {
                // IsAvailableForPlayer is only evaluated after the pull and may change
                // _availabilityState. RemainingSecondsUntilNextVideo is clamped at 0, so the
                // Approximately check passes only when every cooldown has elapsed.
                if (!_pullRequestCompleted ||
                    !IsAvailableForPlayer ||
                    !Mathf.Approximately(RemainingSecondsUntilNextVideo, 0))
                {
                    return false;
                }
                return _adWaterfall.IsReady;
            }
        }

        #endregion

        #region PublicProperties

        public bool IsAvailableOnPlatform { get { return _adWaterfall.HasAdProvider; } }

        public bool IsAvailableForPlayer
        {
            get
            {
                // This first switch only resolves WaitingForAvailability; Available and
                // UnAvailable stay as they are and are saved with the next Serialize. A new player
                // first played 90 hours ago who is not paying stays waiting and gets false; at 100
                // hours the state flips to Available.
                switch (_availabilityState)
                {
                    case Video2AvailabilityState.WaitingForAvailability:
                        if (!_isNewPlayer)
                        {
                            _availabilityState = Video2AvailabilityState.Available;
                        }
                        else
                        {
                            // Are we paying?
                            if (_pullRequestCompleted &&
                                CIGWebService.Instance.Properties.GetBoolean(IsPayingUserServerKey, false))
                            {
                                _availabilityState = Video2AvailabilityState.UnAvailable;
                            }
                            // Are we past time since first startup?
                            else if ((DateTime.UtcNow.Subtract(_firstDateTimePlayed).TotalHours >= MinimumTimeSinceFirstStartupInHours))
                            {
                                _availabilityState = Video2AvailabilityState.Available;
                            }
                        }
                        break;
                }

                switch (_availabilityState)
                {
                    case Video2AvailabilityState.Available:
                        return true;
                    case Video2AvailabilityState.UnAvailable:
                        return false;
                }
                return false;
            }
        }

        #endregion

        #region Serialized

        private void OnSerialize(Dictionary<string, object> dict)
        {
            // Only these three values are saved; the server limits and _unlockTime are rebuilt on
            // every pull.
            var storageDictionary = new StorageDictionary(dict);
            storageDictionary.Set(UnlockStartTimeKey, _unlockStartTime);
            storageDictionary.Set(WatchedVideoTimestampsKey, _watchedVideoTimestamps);
            storageDictionary.Set(Video2AvailableToPlayerKey, (int)_availabilityState);
        }

        private void OnDeserialize(Dictionary<string, object> dict)
        {
            var storageDictionary = new StorageDictionary(dict);
            // A missing start time defaults to now, which restarts the unlock wait.
            _unlockStartTime = storageDictionary.GetDateTime(UnlockStartTimeKey, DateTime.UtcNow);
            _watchedVideoTimestamps = storageDictionary.GetDateTimeList(WatchedVideoTimestampsKey);
            // Saves without this key load as Available.
            _availabilityState = (Video2AvailabilityState)storageDictionary.Get(Video2AvailableToPlayerKey, (int)Video2AvailabilityState.Available);
        }

        private void OnDeserialized()
        {
            // No loaded timestamp list is treated as a fresh start: new unlock time, empty history
            // and waiting eligibility, saved at once.
            if (_watchedVideoTimestamps == null)
            {
                _unlockStartTime = DateTime.UtcNow;
                _watchedVideoTimestamps = new List<DateTime>();
                _availabilityState = Video2AvailabilityState.WaitingForAvailability;
                _serializing.Serialize();
            }

            CIGWebService cigWebService = CIGWebService.Instance;
            cigWebService.PullRequestCompleted += OnPullRequestCompleted;
            // If the pull finished before subscribing, the event will not fire for it, so it is
            // handled here directly.
            if (cigWebService.HasPulled)
            {
                OnPullRequestCompleted();
            }

            AdProviderPool.Instance.AdAvailabilityChangedEvent += OnAdAvailabilityChangedEvent;
        }

        #endregion

        #region Logic

        private void OnPullRequestCompleted()
        {
            // Readiness is captured before the limits change so a transition can be reported;
            // before the first pull this is false.
            var oldReadyState = IsReady;

            // Parameters
            var properties = CIGWebService.Instance.Properties;
            // Defaults when the server lacks a key: 10 s unlock, 180 s between videos, at most 2
            // videos per 1 hour.
            _unlockSeconds = properties.GetInt(UnlockSecondsServerKey, 10);
            _videoTimeoutSeconds = properties.GetInt(TimeoutSecondsServerKey, 180);
            _watchedVideoTimespan = new TimeSpan(properties.GetInt(TimespanHoursServerKey, 1), 0, 0);
            _maxWatchedVideosPerTimespan = properties.GetInt(TimespanMaxVideosServerKey, 2);

            _unlockTime = _unlockStartTime.AddSeconds(_unlockSeconds);
            _pullRequestCompleted = true;

            // Check Ready State
            var newReadyState = IsReady;

            // Any pending validation is cancelled before possibly scheduling a new one, so only
            // one is queued.
            ActionInvoker.CancelInvoke(this, OnValidateVideoAvailability);

            if (oldReadyState != newReadyState)
            {
                FireAvailabilityChangedEvent();
            }

            if (!newReadyState)
            {
                // Waits for the cooldown but at least 30 s; 180 s remaining gives 180, while 0
                // remaining with no ad loaded gives 30.
                float delay = Mathf.Max(RemainingSecondsUntilNextVideo, ProviderAvailabilityValidationDelayInSeconds);
                ActionInvoker.Invoke(this, OnValidateVideoAvailability, delay);
            }
        }

        private void OnVideoWatched(bool success, bool clicked, Action<bool, bool> callback)
        {
            // Pruned without saving because the Serialize below saves the list anyway.
            PruneWatchedVideoTimestamps(false);
            _watchedVideoTimestamps.Add(DateTime.UtcNow);
            _serializing.Serialize();

            ActionInvoker.CancelInvoke(this, OnValidateVideoAvailability);
            // The next check lands exactly when the cooldown ends; with a 180 s timeout it runs
            // 180 s after this watch.
            ActionInvoker.Invoke(this, OnValidateVideoAvailability, RemainingSecondsUntilNextVideo);

            callback(success, clicked);
        }

        void OnValidateVideoAvailability()
        {
            // Pruning with saving keeps the per-timespan count current before readiness is
            // checked.
            PruneWatchedVideoTimestamps(true);

            if (IsReady)
            {
                FireAvailabilityChangedEvent();
            }
            else
            {
                // The check reschedules itself until the video is ready, then stops after firing
                // the event.
                float delay = Mathf.Max(RemainingSecondsUntilNextVideo, ProviderAvailabilityValidationDelayInSeconds);
                ActionInvoker.Invoke(this, OnValidateVideoAvailability, delay);
            }
        }

        private void OnAdAvailabilityChangedEvent(AdProviderType providerType)
        {
            // Changes from providers outside this waterfall are ignored.
            if (_adWaterfall.ContainsAdProvider(providerType))
            {
                FireAvailabilityChangedEvent();
            }
        }

        void PruneWatchedVideoTimestamps(bool serialize)
        {
            DateTime now = DateTime.UtcNow;
            int watchedVideoTimestampCount = _watchedVideoTimestamps.Count;

            // With a 1-hour timespan, a video watched at 10:00 is removed from 11:00 onward.
            _watchedVideoTimestamps.RemoveAll(x => now.Subtract(x) >= _watchedVideoTimespan);
            if (serialize && _watchedVideoTimestamps.Count != watchedVideoTimestampCount)
            {
                _serializing.Serialize();
            }
        }

        #endregion

        #region CooldownValidation

        double RemainingUnlockSeconds
        {
            get
            {
                // Negative once the unlock time has passed; RemainingSecondsUntilNextVideo clamps
                // it to 0.
                return _unlockTime.Subtract(DateTime.UtcNow).TotalSeconds;
            }
        }

        double RemainingVideoTimeoutSeconds
        {
            get
            {
                int watchedVideoTimestampCount = _watchedVideoTimestamps.Count;

                // With no watched videos there is no last timestamp and no wait.
                if (watchedVideoTimestampCount <= 0)
                {
                    return 0;
                }

                // With a 180 s timeout and the last video 60 s ago this gives 120.
                return _videoTimeoutSeconds - DateTime.UtcNow.Subtract(_watchedVideoTimestamps[watchedVideoTimestampCount - 1]).TotalSeconds;
            }
        }

        double RemainingVideoTimespanTimeoutSeconds
        {
            get
            {
                // A server limit of 0 returns double.MaxValue, which keeps the video from ever
                // becoming ready.
                if (_maxWatchedVideosPerTimespan == 0)
                {
                    return double.MaxValue;
                }

                int watchedVideoTimestampCount = _watchedVideoTimestamps.Count;
                if (watchedVideoTimestampCount < _maxWatchedVideosPerTimespan || watchedVideoTimestampCount == 0)
                {
                    return 0;
                }

                // Waits until the oldest stored timestamp leaves the window; with max 2, a 1-hour
                // span and the oldest 40 minutes ago this gives 1200.
                return _watchedVideoTimespan.TotalSeconds - DateTime.UtcNow.Subtract(_watchedVideoTimestamps[0]).TotalSeconds;
            }
        }

        float RemainingSecondsUntilNextVideo
        {
            get
            {
                // float.MaxValue before the first pull keeps IsReady false.
                if (!_pullRequestCompleted)
                {
                    return float.MaxValue;
                }

                // The longest remaining wait wins; unlock at -5, timeout at 120 and timespan at
                // 1200 gives 1200, and all-negative values give 0.
                return Mathf.Max(0, (float)RemainingUnlockSeconds, (float)RemainingVideoTimeoutSeconds, (float)RemainingVideoTimespanTimeoutSeconds);
            }
        }

        #endregion
    }
}
