/*
 * Limits rewarded videos with two rules: at most a set number of rewards inside a window of fixed
 * length, and a minimum gap between any two videos. Initialise supplies the three limits and must
 * run first; until then every check answers false and OnVideoWatched only logs. The window start,
 * the last watch time and the count in the window are kept as UTC ticks and an int through
 * GetValue and SetValue under the VideoRewards2 key with a Forever lifecycle. The limits
 * themselves live only in memory.
 */
using System;
using UnityEngine;
using IXBERO.Storage;

namespace LanvoRix.Ads
{
    public sealed class VideoRewards2Manager : StatefulSingleton<VideoRewards2Manager>
    {
        public const string StorageKey = "VideoRewards2";

        public const string CurrentTimespanStartTimeKey = "CurrentTimespanStartTime";
        public const string LastVideoWatchedTimeKey = "LastVideoWatchedTime";
        public const string VideosWatchedThisTimespanKey = "VideosWatchedThisTimespan";

        public VideoRewards2Manager()
            : base()
        {
        }

        public void Initialise(TimeSpan rewardtimespan, int maxrewardspertimespan, TimeSpan interrewardtimeout)
        {
            VideoRewardsTimespan = rewardtimespan;
            VideoRewardsMaxPerTimespan = maxrewardspertimespan;
            InterVideoTimeout = interrewardtimeout;
            Initialised = true;
        }

        public bool Initialised { get; private set; }

        public TimeSpan VideoRewardsTimespan { get; set; }
        public int VideoRewardsMaxPerTimespan { get; set; }
        public TimeSpan InterVideoTimeout { get; set; }

        public long CurrentTimespanStartTime
        {
            // The default is passed as a long so the (long) unbox cast matches it when nothing is
            // stored yet; a boxed int default would not unbox to long.
            get { return (long)GetValue(CurrentTimespanStartTimeKey, (long)0); }
            private set { SetValue(CurrentTimespanStartTimeKey, value); }
        }

        public long CurrentTimespanEndTime
        {
            // Computed from the stored start plus the current VideoRewardsTimespan, so changing
            // that property moves the end of a window already running. With nothing stored the
            // start is tick 0, so the end lies far in the past and the first watch opens a new
            // window.
            get { return (new DateTime(CurrentTimespanStartTime, DateTimeKind.Utc) + VideoRewardsTimespan).Ticks; }
        }

        public long LastVideoWatchedTime
        {
            get { return (long)GetValue(LastVideoWatchedTimeKey, (long)0); }
            private set { SetValue(LastVideoWatchedTimeKey, value); }
        }

        public int VideosRewardsThisTimespan
        {
            get { return (int)GetValue(VideosWatchedThisTimespanKey, 0); }
            private set { SetValue(VideosWatchedThisTimespanKey, value); }
        }

        public bool CanGetVideoRewardNow()
        {
            return CanGetVideoRewardAtTime(DateTime.UtcNow);
        }

        public bool CanGetVideoRewardAtTime(DateTime time)
        {
            if (!Initialised)
                return false;

            // Strictly greater, so a time exactly at the window end still counts against the old
            // window. Take a one hour window, at most 3 rewards and a 5 minute gap. After a watch
            // at 10:00, a check at 10:02 fails on the gap alone. After watches at 10:00, 10:10 and
            // 10:20, a check at 10:30 fails because 3 is not below 3. A check at 11:01 passes as a
            // new window.
            bool inNewTimespan = time.Ticks > CurrentTimespanEndTime;
            bool rewardsAvailableInThisTimespan = VideosRewardsThisTimespan < VideoRewardsMaxPerTimespan;
            // only allow the watch if it's a new time span OR there are still rewards available in this timespan

            if (inNewTimespan || rewardsAvailableInThisTimespan)
            {
                var lastvideotime = new DateTime(LastVideoWatchedTime, DateTimeKind.Utc);
                var intervideotime = lastvideotime + InterVideoTimeout;

                return intervideotime <= time;
            }

            return false;
        }

        public void OnVideoWatched()
        {
            if (!Initialised)
            {
                Debug.LogError("VideoRewards2Manager has not been initialised");
                return;
            }

            var currenttime = DateTime.UtcNow;

            // A last watch time later than now leaves the stored state untouched and records
            // nothing for this video.
            if (LastVideoWatchedTime > currenttime.Ticks)
            {
                Debug.LogError("LastVideoWatchedTime is in the future");
                return;
            }

            LastVideoWatchedTime = currenttime.Ticks;

            bool inNewTimespan = currenttime.Ticks > CurrentTimespanEndTime;
            if (inNewTimespan)
            {
                // A new window starts at this watch, not at the old end. The count restarts from
                // zero, so the increment below makes it 1.
                CurrentTimespanStartTime = currenttime.Ticks;
                VideosRewardsThisTimespan = 0;
            }

            ++VideosRewardsThisTimespan;

            // The count is still stored when it passes the maximum; going over only changes the
            // log level.
            if (VideosRewardsThisTimespan > VideoRewardsMaxPerTimespan)
                Debug.LogError("Watched " + VideosRewardsThisTimespan + " / " + VideoRewardsMaxPerTimespan + " videos now");
            else
                Debug.Log("Watched " + VideosRewardsThisTimespan + " / " + VideoRewardsMaxPerTimespan + " videos now");
        }

        #region Game State

        /// <summary>
        /// Also put all data into your GameState.cs object.
        /// </summary>
        protected override void OnNewGameState()
        {
        }

        /// <summary>
        /// Where you always read and write from.
        /// </summary>
        /// <returns>Storage key.</returns>
        protected override string GetStorageKey()
        {
            return StorageKey;
        }

        protected override StorageLifecycle GetLifecycle()
        {
            return StorageLifecycle.Forever;
        }

        #endregion
    }
}
