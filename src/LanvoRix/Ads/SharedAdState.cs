using UnityEngine;
using System;

using IXBERO.Core;

namespace LanvoRix.Ads
{
    /// <summary>
    /// This class let's you store state that is shared between all ad networks.
    /// </summary>
    public sealed class SharedAdState : StatefulSingleton<SharedAdState>
    {
        /// <summary>
        /// The server sends this flag under a different name than the one used for local storage.
        /// </summary>
        private const string IsPayingUserWebServiceKey = "is_paying_user";
        private const string IsPayingUserKey = "IsPayingUser";
        private const string IsOfferwallSaleKey = "IsOfferwallSale";
        private const string UserIdKey = "UserId";

        private static IGameInterface _gameInterface;
        public static IGameInterface gameInterface
        {
            get
            {
                // Resolved lazily and cached; if the lookup returns null it is retried on the next
                // access.
                if (_gameInterface == null)
                    _gameInterface = ServiceLocator.Find<IGameInterface>();

                return _gameInterface;
            }
        }

        private Timer _pullRequestTimer;
        private Timer _registerHandlerTimer;

        /// ############ Public Properties ###########

        public bool IsPayingUser
        {
            // Compares against boxed true, so a missing or non-bool stored value reads as false.
            get { return object.Equals(true, GetValue(IsPayingUserKey)); }
            set { SetValue(IsPayingUserKey, value); }
        }

        public bool IsOfferwallSale
        {
            get
            {
                return object.Equals(true, GetValue(IsOfferwallSaleKey));
            }

            set
            {
                SetValue(IsOfferwallSaleKey, value);
            }
        }

        public bool fullScreenAdShowing = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SharedAdState() : base()
        {
            // Runs during construction, so the server settings handler is attached as soon as the
            // singleton exists, retrying until the web service is up.
            RegisterPullRequestFinishedHandler();
        }

        /// <summary>
        /// Pulls the request if the game interface is available.
        /// Otherwise, pulls again later.
        /// </summary>
        public void PullRequestIfAvailable()
        {
            // When the service is available the pull is forced and any retry timer is cancelled so
            // it stops polling.
            if (gameInterface.IsWebServiceAvailable())
            {
                gameInterface.ForcePullRequest();
                if (_pullRequestTimer != null)
                {
                    _pullRequestTimer.Cancel();
                    _pullRequestTimer = null;
                }
            }
            else
            {
                PullRequestLater();
            }
        }

        /// <summary>
        /// Pulls the request some time in the future.
        /// </summary>
        public void PullRequestLater()
        {
            // Only one retry timer exists at a time; repeated calls while waiting do not stack
            // timers, and it fires every 3 seconds.
            if (_pullRequestTimer == null)
                _pullRequestTimer = TimerManager.Instance.CreateClockTimer(DateTime.UtcNow + TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3), PullRequestIfAvailable);
        }

        /// <summary>
        /// Gets the int value from web service that matches the given key.
        /// </summary>
        /// <returns>The int value corresponding.</returns>
        /// <param name="key">The key specified to look for in web service values.</param>
        /// <param name="defaultValue">Default value which will be returned if nothing is found, or an error occurs when parsing.</param>
        public int GetInt(string key, int defaultValue)
        {
            var value = GetValue(key, defaultValue);

            // A stored null falls back to the default instead of being converted.
            if (object.ReferenceEquals(value, null))
                return defaultValue;

            if (value is int)
                return (int)value;

            // Server values may arrive as text, so numeric strings are accepted; a parse failure
            // falls through to the warning.
            if (value is string)
            {
                try
                {
                    return int.Parse((string)value);
                }
                catch
                {
                }
            }

            Debug.LogWarning(string.Format("Unable to get int for key {0}, returning default {1}.", key, defaultValue));
            return defaultValue;
        }

        /// <summary>
        /// Gets the string value from web service that matches the given key.
        /// </summary>
        /// <returns>The string value coresponding.</returns>
        /// <param name="key">The key specified to look for in web service values.</param>
        public string GetString(string key, string defaultValue)
        {
            var value = GetValue(key, defaultValue);

            if (object.ReferenceEquals(value, null))
                return defaultValue;

            // Any non-null stored value is returned as its string form, whatever its type.
            return value.ToString();
        }

        /// <summary>
        /// Registers the pull request finished handler.
        /// If the WebService is not found immediately, it will try again later.
        /// </summary>
        private void RegisterPullRequestFinishedHandler()
        {
            if (gameInterface.IsWebServiceAvailable())
            {
                // The handler is registered first and then called once, so settings already pulled
                // before registration are also applied.
                gameInterface.RegisterPullRequestCompletedHandler(PullAdSettings);
                PullAdSettings();

                if (_registerHandlerTimer != null)
                {
                    _registerHandlerTimer.Cancel();
                    _registerHandlerTimer = null;
                }
            }
            else if (_registerHandlerTimer == null)
            {
                // Polls every half second until the web service appears; the timer is cancelled in
                // the branch above once it does.
                _registerHandlerTimer = TimerManager.Instance.CreateClockTimer(DateTime.UtcNow + TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(0.5), RegisterPullRequestFinishedHandler);
            }
        }

        /// <summary>
        /// Pulls the ad settings from web service interface.
        /// </summary>
        private void PullAdSettings()
        {
            // Gets all relevant parameters from pull request; 
            var serverSettings = gameInterface.GetServerSettings();
            if (serverSettings == null)
            {
                Debug.LogWarning("Server settings is null.");
                return;
            }

            // Only keys the interstitial settings declare are copied; other server values are
            // ignored.
            foreach (var key in SettingsObject<InterstitialSettings>.Instance.WebserviceSettingKeys)
            {
                if (serverSettings.ContainsKey(key))
                    SetValue(key, serverSettings[key]);
            }

            if (serverSettings.ContainsKey("loadingscreen_minutes"))
                SetValue("loadingscreen_minutes", serverSettings["loadingscreen_minutes"]);
            
            // Only change the paying user flag when the server explicitly says so.
            if (serverSettings.ContainsKey(IsPayingUserWebServiceKey))
            {
                // Only the exact strings "true" and "false" change the flag; any other value
                // leaves the stored flag as it was.
                if (object.Equals("true", serverSettings[IsPayingUserWebServiceKey]))
                    IsPayingUser = true;
                else if (object.Equals("false", serverSettings[IsPayingUserWebServiceKey]))
                    IsPayingUser = false;
            }
        }

        #region Game State.

        /// <summary>
        /// Also put all data into your GameState.cs object.
        /// </summary>
        protected override void OnNewGameState()
        {
        }

        /// <summary>
        /// Where you always read and write from.
        /// </summary>
        /// <returns>Storage key for shared ad state.</returns>
        protected override string GetStorageKey()
        {
            return "SharedAdState";
        }

        /// <summary>
        /// Forever lifecycle keeps this state across sessions rather than resetting it per game.
        /// </summary>
        protected override IXBERO.Storage.StorageLifecycle GetLifecycle()
        {
            return IXBERO.Storage.StorageLifecycle.Forever;
        }

        #endregion
    }
}
