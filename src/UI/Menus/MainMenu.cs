/*
 * Runs the main menu. Awake wires each button to its handler, fills the newsfeed from a setting
 * and shows the version, and a static ad-removal event keeps the remove-ads button current. Start
 * shows an update notice at most once per run, and the online entry points are blocked by a prompt
 * when a mandatory update is missing. While enabled, the menu reports test-purchase results,
 * scrolls the newsfeed each frame, and quits on Escape.
 */
using System.Text;
using DerbyBase;
using DerbyBase.UI.Menus;
using DerbyBase.UI.Menus.Multiplayer;
using AlvoLor.Analytics;
using AlvoLor.Ads;
using AlvoLor.Billing;
using AlvoLor.Core;
using AlvoLor.Core.Settings;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
    public class MainMenu : DerbyMenu
    {
        #region Fields

        /// <summary>
        /// Seconds the newsfeed pauses at its start and at its end.
        /// </summary>
        private const float ScrollStayTime = 2f;

        public Button OnlineMatchButton;
        public Button FriendMatchButton;
        public Button HostFriendMatchButton;
        public Button JoinFriendMatchButton;
        public Button PracticeButton;
        public Button CareerButton;
        public Button GarageButton;
        public Button PlayerProfileButton;
        public Button MoreGamesButton;
        public Button OptionsButton;
        public Button RemoveAdsButton;
        public Button TestPurchaseButton;
        public Button FacebookButton;

        public Text VersionText;

        public Image FriendMaintenanceImage;
        public Text NewsfeedText;
        public ScrollRect NewsfeedScrollRect;

        /// <summary>
        /// Remaining pause time; it counts down every frame and goes negative while the feed
        /// scrolls.
        /// </summary>
        private float currentScrollStayTime;

        /// <summary>
        /// Static so the update notice appears once per application run, not each time a main menu
        /// starts.
        /// </summary>
        private static bool hasShownUpdateMessage;

        public Sprite UpdateYesButtonSprite;

        /// <summary>
        /// Fraction of the scroll range moved per second; at 0.03, the feed crosses its whole range
        /// in about 33 seconds.
        /// </summary>
        public float NewsfeedScrollSpeed = 0.03f;

        public Product RemoveAdsProduct;
        public Product TestProduct;

        public DerbyBase.UI.Components.ExpandableMenu.ExpandableMenu FriendButtonsMenu;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            this.OnlineMatchButton.onClick.AddListener(this.OnOnlineButtonClicked);
            this.FriendMatchButton.onClick.AddListener(this.OnFriendMatchButtonClicked);
            this.HostFriendMatchButton.onClick.AddListener(this.OnHostFriendMatchButtonClicked);
            this.JoinFriendMatchButton.onClick.AddListener(this.OnJoinFriendMatchButtonClicked);
            this.CareerButton.onClick.AddListener(OnCareerButtonClicked);
            this.GarageButton.onClick.AddListener(OnGarageButtonClicked);
            this.PlayerProfileButton.onClick.AddListener(OnPlayerProfileButtonClicked);
            this.PracticeButton.onClick.AddListener(OnPracticeButtonClicked);
            this.MoreGamesButton.onClick.AddListener(OnMoreGamesButton);
            this.OptionsButton.onClick.AddListener(OnOptionsClicked);
            this.RemoveAdsButton.onClick.AddListener(OnRemoveAdsButtonClicked);
            this.TestPurchaseButton.onClick.AddListener(OnTestPurchase);
            this.FacebookButton.onClick.AddListener(OnFacebookButtonClicked);

            this.UpdateRemoveAdsButtonVisibility();
            DerbyAdManager.OnAreAdsRemovedChanged += this.OnAreAdsRemovedChanged;

            // updates the scroller text
            var settings = AlvoLor.Core.Settings.SettingsManager.Settings;
            // The feed text comes from this settings key and is converted with ToRichText; without
            // the key, the text set in the scene stays.
            if (settings.TryGetSetting("newsfeed_scroller_text", out string text))
            {
                this.NewsfeedText.text = text.ToRichText();
            }

            this.VersionText.text = Application.version;

            this.DisableBackButton = true;

            this.TestPurchaseButton.gameObject.SetActive(this.TestProduct != null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The ad-removal event is static and outlives this object, so it is unsubscribed here,
            // except while the core is shutting down.
            if (AlvoLorCore.IsShuttingDown) return;

            DerbyAdManager.OnAreAdsRemovedChanged -= this.OnAreAdsRemovedChanged;
        }

        protected override void Start()
        {
            base.Start();
            if (DerbyBase.DerbySettingsManager.IsUpdateAvailable && !hasShownUpdateMessage)
            {
                hasShownUpdateMessage = true;
                this.ShowUpdateNotification();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The showcased car is reset each time the menu is enabled.
            MainMenuManager.ResetCar();

            // Billing handlers are attached only while the menu is enabled and are removed in
            // OnDisable, so test-purchase results are reported only during that time.
            BillingManager.OnPurchaseCompleted += this.OnPurchaseCompleted;
            BillingManager.OnPurchaseFailed += this.OnPurchaseFailed;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            BillingManager.OnPurchaseCompleted -= this.OnPurchaseCompleted;
            BillingManager.OnPurchaseFailed -= this.OnPurchaseFailed;
        }

        protected override void Update()
        {
            base.Update();
            this.UpdateNewsfeedScroller();

            if (Input.GetKeyUp(KeyCode.Escape) && !AdManager.IsShowingInterstitial)
            {
                Application.Quit();
            }
        }

        #endregion

        #region Utility methods

        private void UpdateNewsfeedScroller()
        {
            // Taken before the decrement, so among the frames that get past the early return, this
            // is true only on the frame a pause ends.
            bool wasStaying = this.currentScrollStayTime > 0f;
            if ((this.currentScrollStayTime -= Time.deltaTime) > 0f)
                return;

            float newPos = this.NewsfeedScrollRect.horizontalNormalizedPosition;
            bool isAtEndPosition = newPos > 0.999f;

            // A pause that ends at the end position jumps back to the start and pauses there for
            // another 2 seconds.
            if (wasStaying && isAtEndPosition)
            {
                this.NewsfeedScrollRect.horizontalNormalizedPosition = 0f;
                this.currentScrollStayTime = ScrollStayTime;
                return;
            }

            // Reaching the end while scrolling starts the 2-second pause at the end.
            if (isAtEndPosition)
            {
                this.currentScrollStayTime = ScrollStayTime;
                return;
            }

            // The step is this frame's share of NewsfeedScrollSpeed, clamped to 0..1; for example,
            // at 60 fps and 0.03 it is 0.0005 per frame.
            newPos += Mathf.Clamp(Time.deltaTime * this.NewsfeedScrollSpeed, 0f, 1f);
            this.NewsfeedScrollRect.horizontalNormalizedPosition = newPos;
        }

        private void UpdateRemoveAdsButtonVisibility()
        {
            bool isVisible = !DerbyAdManager.AreAdsRemoved;

            this.RemoveAdsButton.gameObject.SetActive(isVisible);
            // This runs from Awake and on every ad-removal change, so UI coroutines on the button
            // are stopped before any new pulse starts.
            UiManager.StopUiCoroutines(this.RemoveAdsButton.gameObject);
            if (isVisible)
            {
                this.RemoveAdsButton.image.Pulsate(1.2f, float.PositiveInfinity, Vector3.one * 1.1f);
            }
        }

        private void ShowUpdateNotification()
        {
            var sb = new StringBuilder();
            // The notice is rich text: the version, the description, an extra line when the update
            // is mandatory, and then a store-page question.
            sb.AppendFormat("<size=60>Update <color=orange>{0}</color> is available!</size>\n",
                DerbyBase.DerbySettingsManager.UpdateVersion);
            sb.AppendLine("<size=40><color=orange>New features:</color></size>\n");
            sb.Append("<size=45><i>");
            sb.Append(DerbyBase.DerbySettingsManager.UpdateDescription);
            sb.Append("</i></size>\n\n<size=50>");

            if (DerbyBase.DerbySettingsManager.IsUpdateMandatory)
            {
                sb.Append("This update <color=orange>must be installed</color> to continue playing online. ");
            }

            sb.Append("Would you like to go to the store page? </size>");

            var messageBox = MenuManager.ActivateMessageBox("Update available", sb.ToString(), MessageBox.MessageBoxOptions.YesNo);
            // Yes opens the update URL from settings. The first button gets the update sprite, the
            // message font drops to 40, and the box may grow to 900 units tall.
            messageBox.OnYesClicked += () => Application.OpenURL(DerbyBase.DerbySettingsManager.UpdateUrl);
            messageBox.Buttons[0].image.sprite = UpdateYesButtonSprite;
            messageBox.MessageText.fontSize = 40;

            var size = messageBox.MaxSize;
            size.y = 900f;
            messageBox.MaxSize = size;
        }

        /// <summary>
        /// Shorter prompt used when online play is blocked; it has no description and keeps the
        /// default font size.
        /// </summary>
        private void ShowUpdateMandatoryNotification()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("<size=60>Update <color=orange>{0}</color> is available!</size>\n\n",
                DerbyBase.DerbySettingsManager.UpdateVersion);
            sb.AppendFormat("You <color=orange>must update</color> to continue playing online. Would you like to go to the store page?");

            var messageBox = MenuManager.ActivateMessageBox("Update available", sb.ToString(), MessageBox.MessageBoxOptions.YesNo);
            messageBox.OnYesClicked += () => Application.OpenURL(DerbyBase.DerbySettingsManager.UpdateUrl);
            messageBox.Buttons[0].image.sprite = UpdateYesButtonSprite;

            var size = messageBox.MaxSize;
            size.y = 900f;
            messageBox.MaxSize = size;
        }

        /// <summary>
        /// Shows the mandatory prompt and returns false only when an update is both available and
        /// mandatory; practice, garage and the other offline menus do not call this.
        /// </summary>
        private bool VerifyCanPlayOnline()
        {
            if (DerbyBase.DerbySettingsManager.IsUpdateAvailable && DerbyBase.DerbySettingsManager.IsUpdateMandatory)
            {
                this.ShowUpdateMandatoryNotification();
                return false;
            }

            return true;
        }

        #endregion

        #region Event Handling

        private void OnAreAdsRemovedChanged(bool areRemoved)
        {
            this.UpdateRemoveAdsButtonVisibility();

            // Thanks the player only when ads become removed; the button is refreshed either way.
            if (areRemoved)
            {
                MenuManager.ActivateMessageBox("Purchase completed",
                    "All ads have been <color=orange>removed</color>.\nThanks for your support!", MessageBox.MessageBoxOptions.OkButton);
            }
        }

        private void OnPurchaseCompleted(Product product)
        {
            // These handlers only show a message for the test product and ignore results for any
            // other product.
            if (product == this.TestProduct)
            {
                MenuManager.ActivateMessageBox("IAP successful", "Test purchase successful.", MessageBox.MessageBoxOptions.OkButton);
            }
        }

        private void OnPurchaseFailed(Product product, PurchaseFailureReason purchaseFailureReason)
        {
            if (product == this.TestProduct)
            {
                MenuManager.ActivateMessageBox("IAP failed", "Test purchase failed.", MessageBox.MessageBoxOptions.OkButton);
            }
        }

        private void OnOnlineButtonClicked()
        {
            if (!this.VerifyCanPlayOnline()) return;

            MenuManager.ActivateMenu<OnlineMatchMenu>();
        }

        private static void OnCareerButtonClicked()
        {
            var settings = SettingsManager.Settings;
            // Without the singleplayer_link setting, the button does nothing.
            if (!settings.TryGetSetting("singleplayer_link", out string linkToCareerWebsite)) return;

            Application.OpenURL(linkToCareerWebsite);
        }

        private static void OnPracticeButtonClicked()
        {
            var hostMenu = MenuManager.ActivateMenu<HostMenu>();
            // Practice reuses the host menu in singleplayer mode, while the host-friend button
            // uses it in private mode.
            hostMenu.Mode = HostMenu.HostMode.Singleplayer;
        }

        private void OnFriendMatchButtonClicked()
        {
            this.FriendButtonsMenu.Toggle();
        }

        private void OnHostFriendMatchButtonClicked()
        {
            if (!this.VerifyCanPlayOnline()) return;

            var hostMenu = MenuManager.ActivateMenu<HostMenu>();
            hostMenu.Mode = HostMenu.HostMode.Private;
        }

        private void OnJoinFriendMatchButtonClicked()
        {
            if (!this.VerifyCanPlayOnline()) return;

            // The join menu opens without being added to the menu stack.
            MenuManager.ActivateMenu<JoinFriendMatchMenu>(isInteractive: true, addToStack: false);
        }

        private static void OnGarageButtonClicked()
        {
            MenuManager.ActivateMenu<Derby.Garage.UI.Menus.GarageMenu>();
        }

        private static void OnPlayerProfileButtonClicked()
        {
            MenuManager.ActivateMenu<DerbyBase.Progression.PlayerProfileMenu>();
        }

        private static void OnMoreGamesButton()
        {
            AnalyticsManager.TrackEvent("misc:clicks:moregames");

            // The click is tracked first, then the more_games ad placement is shown; a failure
            // only logs a warning with the returned message.
            bool success = AdManager.ShowAd("more_games", out string errorMessage, true);
            if (!success)
            {
                Debug.LogWarningFormat("Could not show more games: {0}", errorMessage);
            }
        }

        private static void OnOptionsClicked()
        {
            MenuManager.ActivateMenu<OptionsMenu>();
        }

        private void OnRemoveAdsButtonClicked()
        {
            BillingManager.InitiatePurchase(this.RemoveAdsProduct);
        }

        private void OnTestPurchase()
        {
            BillingManager.InitiatePurchase(this.TestProduct);
        }

        private static void OnFacebookButtonClicked()
        {
            Application.OpenURL("https://www.facebook.com/ExampleStudio/");
        }

        #endregion
    }
} // namespace Derby.UI.Menus
