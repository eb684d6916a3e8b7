// Stand-ins for the outside services: ads (no ad network here), billing (always answers unpaid),
// analytics (to the console) and the UniPasteBoard clipboard plugin (held in memory).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoLor.Ads
{
    public class AdPlacement
    {
        public string Name;
    }

    public static class AdManager
    {
        /// <summary>
        /// Never raised: no ad is ever shown.
        /// </summary>
        public static event Action<AdPlacement> OnAdClosed;

        public static bool IsShowingInterstitial => false;

        public static bool ShowAd(string placement, out string errorMessage, bool restartBackgroundMusic)
        {
            errorMessage = "there is no ad network for placement " + placement;
            return false;
        }

        public static bool ShowAd(string placement, bool restartBackgroundMusic)
        {
            var shown = ShowAd(placement, out var errorMessage, restartBackgroundMusic);
            Debug.Log("Ad not shown: " + errorMessage);
            return shown;
        }
    }
}

namespace AlvoLor.Billing
{
    public class Product : ScriptableObject
    {
        public string Id;
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
    }

    public static class BillingManager
    {
        public static event Action<Product> OnPurchaseCompleted;
        public static event Action<Product, PurchaseFailureReason> OnPurchaseFailed;

        /// <summary>
        /// There is no store: every purchase fails as unpaid.
        /// </summary>
        public static void InitiatePurchase(Product product) => OnPurchaseFailed?.Invoke(product, PurchaseFailureReason.PurchasingUnavailable);

        /// <summary>
        /// For a test's own call only: reports the product as paid.
        /// </summary>
        public static void CompletePurchase(Product product) => OnPurchaseCompleted?.Invoke(product);
    }
}

namespace AlvoLor.Analytics
{
    public static class AnalyticsManager
    {
        public static readonly Dictionary<int, string> Dimensions = new Dictionary<int, string>();

        public static void TrackEvent(string eventName) => UnityEngine.Analytics.Analytics.CustomEvent(eventName);

        public static void SetDimension(int index, string value) => Dimensions[index] = value;
    }
}

public static class UniPasteBoard
{
    private static string clipboard = "";

    public static void SetClipBoardString(string text) => clipboard = text;

    public static string GetClipBoardString() => clipboard;
}
