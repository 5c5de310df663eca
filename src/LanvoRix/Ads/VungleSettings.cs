using System;
using System.Collections.Generic;

using LanvoRix.Ads;
using UnityEngine;

namespace LanvoRix.Ads
{
    /// <summary>
    /// A settings object for the Vungle Plugin.
    /// </summary>
    public class VungleSettings : SettingsObject<VungleSettings>
    {
        /// <summary>
        /// Key to store Vungle app id in a config file.
        /// </summary>
        private const string AppIdKey = "AppId";

        /// <summary>
        /// Key to store Vungle ad weight to add to the ad mediation randomiser in a config file.
        /// </summary>
        private const string WeightKey = "Weight";

        /// <summary>
        /// Constructor.
        /// </summary>
        public VungleSettings()
        {
        }

        /// ############ Public Properties for settings config ###########
        public string AppId        { get { return GetSetting(AppIdKey, String.Empty); } }
        /// <summary>
        /// The weight is stored as text, so it is parsed on every read.
        /// </summary>
        public int Weight
        {
            get 
            {
                // The default is given as text because the setting store holds strings; it is
                // parsed like any stored value.
                var setting = GetSetting(WeightKey, "1");
                try
                {
                    return int.Parse(setting);
                }
                catch
                {
                    // Just return the default value of 1.
                }

                // Reached when the stored text is not a valid int or overflows, so a malformed
                // weight behaves like a missing one.
                return 1;
            }
        }
        /// <summary>
        /// Gets the keys of all settings in this object.
        /// </summary>
        /// <returns>The keys.</returns>
        public override List<string> GetKeys()
        {
            // Only these two keys are configurable for this network.
            var keys = new List<string>
            {
                AppIdKey,
                WeightKey
            };

            return keys;
        }
    }
}
