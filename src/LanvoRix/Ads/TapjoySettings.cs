using System;
using System.Collections.Generic;

using LanvoRix.Ads;
using UnityEngine;

namespace LanvoRix.Ads
{
    /// <summary>
    /// A settings object for the Tapjoy Plugin.
    /// </summary>
    public class TapjoySettings : SettingsObject<TapjoySettings>
    {
        /// <summary>
        /// Key to store Tapjoy App ID setting in a config file.
        /// </summary>
        private const string AppIdKey = "AppId";

        /// <summary>
        /// Key to store Tapjoy Secret Key setting in a config file.
        /// </summary>
        private const string SecretKeyKey = "SecretKey";

        /// <summary>
        /// Key to store Tapjoy Currency Id setting in a config file.
        /// </summary>
        private const string CurrencyIdKey = "CurrencyId";

        /// <summary>
        /// Key to store Tapjoy Currency Id (sale) setting in a config file.
        /// </summary>
        private const string CurrencyIdSaleKey = "CurrencyIdSale";

        /// <summary>
        /// Key to store Tapjoy Reward Currency setting in a config file.
        /// </summary>
        private const string RewardCurrencyKey = "RewardCurrency";

        /// <summary>
        /// Key to store Tapjoy Event Ids setting in a config file.
        /// The interstitial type name is appended to select a specific event.
        /// </summary>
        private const string EventIdsKeyPrefix = "EventIds_";

        /// <summary>
        /// These keys share the EventIds_ prefix, so an InterstitialType member with the same name
        /// would resolve to the same config entry as one of them.
        /// </summary>
        private const string _tapjoyLevel5ReachedKey = "EventIds_Level5Reached";
        private const string _tapjoyLevel7ReachedKey = "EventIds_Level7Reached";
        private const string _tapjoyLevel10ReachedKey = "EventIds_Level10Reached";
        private const string _tapjoyTutorialCompletedKey = "EventIds_TutorialCompleted";
        private const string _tapjoyLevel25EmployeesKey = "EventIds_Level25Employees";
        private const string _tapjoyLevel50EmployeesKey = "EventIds_Level50Employees";
        private const string _tapjoy100EmployeesKey = "EventIds_100Employees";
        private const string _tapjoy150EmployeesKey = "EventIds_150Employees";

        /// <summary>
        /// Constructor.
        /// </summary>
        public TapjoySettings()
        {
        }

        /// <summary>
        /// Gets all event ids for the specified interstitial type from config.
        /// All ids are separated by a comma.
        /// </summary>
        /// <returns>The event ids for specified type.</returns>
        /// <param name="type">The interstitial type.</param>
        public string[] GetEventIds(InterstitialType type)
        {
            // An empty or missing setting splits into a single empty string, so the result always
            // has at least one element, never zero.
            return GetSetting(GetEventIdKey(type), string.Empty).Split(',');
        }

        /// ############ Public Properties for settings config ###########
        public string AppId                 { get { return GetSetting(AppIdKey, String.Empty); } }
        public string SecretKey             { get { return GetSetting(SecretKeyKey, String.Empty); } }
        /// <summary>
        /// A method rather than a property because it takes the sale flag; the sale and regular ids
        /// are separate config entries.
        /// </summary>
        public string CurrencyId(bool sale)  { return GetSetting(sale ? CurrencyIdSaleKey : CurrencyIdKey, String.Empty); }
        public string RewardCurrency        { get { return GetSetting(RewardCurrencyKey, String.Empty); } }
        /// <summary>
        /// Each action id falls back to an empty string when unset, so callers must treat empty as
        /// "no action configured".
        /// </summary>
        public string TapjoyLevel5ReachedActionID         { get { return GetSetting(_tapjoyLevel5ReachedKey, String.Empty); }}
        public string TapjoyLevel7ReachedActionID         { get { return GetSetting(_tapjoyLevel7ReachedKey, String.Empty); }}
        public string TapjoyLevel10ReachedActionID        { get { return GetSetting(_tapjoyLevel10ReachedKey, String.Empty); }}
        public string TapjoyTutorialCompletedActionID     { get { return GetSetting(_tapjoyTutorialCompletedKey, String.Empty); }}
        public string Tapjoy25EmployeesActionID           { get { return GetSetting(_tapjoyLevel25EmployeesKey, String.Empty); }}
        public string Tapjoy50EmployeesActionID           { get { return GetSetting(_tapjoyLevel50EmployeesKey, String.Empty); }}
        public string Tapjoy100EmployeesActionID          { get { return GetSetting(_tapjoy100EmployeesKey, String.Empty); }}
        public string Tapjoy150EmployeesActionID          { get { return GetSetting(_tapjoy150EmployeesKey, String.Empty); }}

        /// <summary>
        /// Gets the event id key, for every type of interstitial.
        /// </summary>
        /// <returns>The event id key.</returns>
        /// <param name="type">Type.</param>
        protected string GetEventIdKey(InterstitialType type) { return EventIdsKeyPrefix + type.ToString(); }

        /// <summary>
        /// Gets the keys of all settings in this object.
        /// </summary>
        /// <returns>The keys.</returns>
        public override List<string> GetKeys()
        {
            // Every key listed here is exposed for configuration; a new setting needs its key
            // added here as well as a getter.
            var keys = new List<string>
            {
                AppIdKey,
                SecretKeyKey,
                CurrencyIdKey,
                CurrencyIdSaleKey,
                RewardCurrencyKey,
                _tapjoyLevel5ReachedKey,
                _tapjoyLevel7ReachedKey,
                _tapjoyLevel10ReachedKey,
                _tapjoyTutorialCompletedKey,
                _tapjoyLevel25EmployeesKey,
                _tapjoyLevel50EmployeesKey,
                _tapjoy100EmployeesKey,
                _tapjoy150EmployeesKey
            };

            // One key per InterstitialType value is added, so adding an enum member adds a config
            // key without further changes.
            foreach (InterstitialType type in Enum.GetValues(typeof(InterstitialType)))
                keys.Add(GetEventIdKey(type));

            return keys;
        }
    }
}
