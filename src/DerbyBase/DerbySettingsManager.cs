/*
 * Reads the update notice from the shared settings and tracks whether ads were removed. Each
 * update property looks its key up afresh, and a missing key gives an empty string. The ad flag is
 * stored in PlayerPrefs as 1 or 0. A static constructor subscribes to completed purchases, and
 * buying the remove-ads product sets the flag, saves it and raises the change event.
 */
using System;
using AlvoLor.Billing;
using AlvoLor.Core.Settings;
using UnityEngine;

namespace DerbyBase
{
    /// <summary>
    /// The game's update notice, from the settings file.
    /// </summary>
    public static class DerbySettingsManager
    {
        /// <summary>
        /// An empty or malformed latest_version fails TryParse, so no update is shown. For example,
        /// "1.2" beats an app version of "1.1.0" because its minor part is larger. Version.Parse
        /// throws if Application.version is not a valid version.
        /// </summary>
        public static bool IsUpdateAvailable =>
            Version.TryParse(UpdateVersion, out var latest) && latest > Version.Parse(Application.version);

        /// <summary>
        /// Only the exact lowercase string "true" counts as mandatory.
        /// </summary>
        public static bool IsUpdateMandatory => GetSetting("update_mandatory") == "true";

        public static string UpdateVersion => GetSetting("latest_version");

        public static string UpdateDescription => GetSetting("update_description");

        public static string UpdateUrl => GetSetting("update_url");

        private static string GetSetting(string key)
        {
            return SettingsManager.Settings.TryGetSetting(key, out var value) ? value : string.Empty;
        }
    }

    /// <summary>
    /// Whether the player has bought the removal of ads; kept in PlayerPrefs.
    /// </summary>
    public static class DerbyAdManager
    {
        public const string RemoveAdsProductId = "remove_ads";
        private const string AreAdsRemovedKey = "ads_removed";

        public static event Action<bool> OnAreAdsRemovedChanged;

        static DerbyAdManager()
        {
            BillingManager.OnPurchaseCompleted += OnPurchaseCompleted;
        }

        public static bool AreAdsRemoved
        {
            get { return PlayerPrefs.GetInt(AreAdsRemovedKey) == 1; }
            private set
            {
                PlayerPrefs.SetInt(AreAdsRemovedKey, value ? 1 : 0);
                PlayerPrefs.Save();
                OnAreAdsRemovedChanged?.Invoke(value);
            }
        }

        private static void OnPurchaseCompleted(Product product)
        {
            if (product.Id == RemoveAdsProductId)
            {
                AreAdsRemoved = true;
            }
        }
    }
}
