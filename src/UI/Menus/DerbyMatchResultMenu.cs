/*
 * Runs the end-of-round screen that sits beneath a game-mode score menu. Awake reads the derby
 * game state to choose which buttons appear, and keeps the button row hidden. Outside the
 * tutorial, OnDone waits two seconds and then opens the score menu, which reveals the buttons. The
 * arrows switch between this screen and the score menu, and focus changes decide which arrow
 * shows.
 */
using DerbyBase.Gameplay;
using DerbyBase.Gameplay.GameModes.Derby;
using DerbyBase.UI.Menus;
using DerbyBase.UI.Menus.RoundEnd;
using DerbyBase.Tutorial;
using AlvoLor.Ads;
using AlvoLor.Core;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Derby.UI.Menus
{
    public class DerbyMatchResultMenu : RoundEndMenu
    {
        #region Fields

        public NpButton ArrowLeft;

        public NpButton ArrowRight;

        public NpButton QuitButton;

        public NpButton LobbyButton;

        public NpButton FindNewMatchButton;

        /// <summary>
        /// These elements are moved to this menu's parent the first time the score menu opens.
        /// </summary>
        public RectTransform[] Exclude;

        public RectTransform ButtonsRoot;

        public RectTransform LevelProgressionBox;

        public RectTransform ChallengesBox;

        /// <summary>
        /// Decided in Awake from the server's derby rules; when the lobby button is pressed, it
        /// picks between advancing the rotation and restarting the round.
        /// </summary>
        private bool isUsingLevelRotation;
        /// <summary>
        /// Guards the one-time move of the Exclude elements.
        /// </summary>
        private bool hasUnhookedComponents;

        #endregion

        #region Computed properties

        /// <summary>
        /// Gets or sets the value indicating whether the navigation buttons should be shown.
        /// </summary>
        public bool IsNavigationEnabled { get; private set; }

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            this.ArrowRight.onClick.AddListener(this.OnRightArrowClicked);
            this.ArrowLeft.onClick.AddListener(this.OnLeftArrowClicked);
            this.QuitButton.onClick.AddListener(this.OnQuitButtonClicked);
            this.LobbyButton.onClick.AddListener(this.OnLobbyButtonClicked);
            this.FindNewMatchButton.onClick.AddListener(this.OnFindNewMatchButtonClicked);
            this.ArrowLeft.image.Pulsate(1.3f, float.PositiveInfinity, Vector3.one * 1.2f);
            this.ArrowRight.image.Pulsate(1.3f, float.PositiveInfinity, Vector3.one * 1.2f);

            var gameState = DerbyGameState.Instance as DerbyGameState;
            if (gameState != null)
            {
                bool isAutoDisconnecting = gameState.IsAutoDisconnecting;
                // A negative return-to-lobby time means the match is still running, and any value
                // from zero up means it has ended.
                bool isMatchEnded = gameState.ReturnToLobbyTime >= 0f;

                // show find new match button if the match is ended
                this.FindNewMatchButton.gameObject.SetActive(isMatchEnded && !NetworkServer.active);

                // show lobby button only if we are gonna show the score board
                this.LobbyButton.gameObject.SetActive(!isAutoDisconnecting);

                // set lobby button text depending on whether level rotation is used
                if (!isAutoDisconnecting && !isMatchEnded)
                {
                    // The rules are read only while the match continues, because only then does
                    // the lobby button restart or continue; a null rules object counts as no
                    // rotation.
                    var settings = Server.Instance.Settings;
                    var rules = (DerbyGameRules) settings.GameRules;
                    isUsingLevelRotation = rules != null && rules.UseLevelRotation;
                    this.LobbyButton.Text.text = this.isUsingLevelRotation ? "Continue" : "Restart";
                }

                // show an ad in a lan game with a single human player
                if (Client.Instance.IsLanGame && gameState.HumanPlayers.Count == 1)
                {
                    AdManager.ShowAd("main_menu", false);
                }
            }

            // hide buttons root until the major animations are shown
            this.ButtonsRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Advances the level rotation from the current rules and mode, writes the next scene's
        /// file name and the next mode into the server settings, and applies them with
        /// ChangeSettings.
        /// </summary>
        private static void GoToNextLevelPractice()
        {
            var settings = Server.Instance.Settings;
            var rules = (DerbyGameRules)settings.GameRules;

            DerbyGameMode.AdvanceLevelRotation(rules, settings.GameMode, out var nextScene, out var nextMode);
            settings.GameMode = nextMode;
            settings.Scene = nextScene.FileName;

            Server.Instance.ChangeSettings(settings);
        }

        private void OnRightArrowClicked()
        {
            this.CloseScoreMenu();
        }

        private void OnLeftArrowClicked()
        {
            this.ShowScoreMenu();
        }

        private void OnQuitButtonClicked()
        {
            NetplayManager.Disconnect();
        }

        private void OnLobbyButtonClicked()
        {
            // Before the match ends, the button acts at once. Afterwards, the button row is
            // swapped for the waiting text, and that text also stops ShowScoreMenu from bringing
            // the buttons back.
            if (DerbyGameState.Instance.ReturnToLobbyTime < 0f)
            {
                if (this.isUsingLevelRotation)
                {
                    GoToNextLevelPractice();
                }
                else
                {
                    DerbyGameMode.Instance.StartRound();
                }
            }
            else
            {
                this.ButtonsRoot.gameObject.SetActive(false);
                this.WaitingForServerText.gameObject.SetActive(true);
            }
        }

        protected virtual void OnFindNewMatchButtonClicked()
        {
            // Sets the FindNewMatch flag on MainMenuManager before disconnecting; the method is
            // virtual so subclasses can replace this behaviour.
            MainMenuManager.FindNewMatch = true;
            NetplayManager.Disconnect();
        }

        public override void OnGainedFocus()
        {
            base.OnGainedFocus();
            // Gaining focus means this screen is on top, so the left arrow (open scores) shows;
            // losing focus shows the right arrow (back to results).
            this.UpdateNavigation(isChangingState: true, newIsEnabled: true);
        }

        public override void OnLostFocus()
        {
            base.OnLostFocus();
            this.UpdateNavigation(isChangingState: true, newIsEnabled: false);
        }

        protected override void OnDone()
        {
            base.OnDone();

            // wait before showing the score menu so the player can see the end game effects
            if (!TutorialManager.IsTutorialInProgress)
            {
                this.StartCoroutine(this.ShowScoreMenuDelayed());
            }
        }

        /// <summary>
        /// Stores the flag and refreshes the arrows from whether this menu's object is active in
        /// the hierarchy, rather than from a focus change.
        /// </summary>
        public void SetNavigationEnabled(bool isNavigationEnabled)
        {
            this.IsNavigationEnabled = isNavigationEnabled;
            this.UpdateNavigation(isChangingState: false, newIsEnabled: false);
        }

        /// <summary>
        /// Shows the appropriate score menu for the current game mode.
        /// </summary>
        public Menu ShowScoreMenu()
        {
            // move the excluded elements out of this menu once
            if (!this.hasUnhookedComponents)
            {
                for (int i = 0; i < this.Exclude.Length; i++)
                {
                    var rt = this.Exclude[i];
                    // Reparenting takes these elements out of this menu's hierarchy, so they no
                    // longer follow this menu's own activation.
                    rt.SetParent(this.RectTransform.parent);
                }

                this.hasUnhookedComponents = true;
            }

            this.SetNavigationEnabled(true);

            var scorePrefab = DerbyGameState.Instance.GetScoreMenuPrefab();

            var previousActiveMenu = MenuManager.MainWindow.ActiveMenu;
            // If a menu of the score prefab's type is already active, that menu is returned
            // instead of opening a second one, and the button row is left as it is.
            if (previousActiveMenu.GetType() == scorePrefab.GetType())
            {
                return previousActiveMenu;
            }

            if (!this.WaitingForServerText.gameObject.activeSelf)
            {
                // The button row first appears here, unless the lobby button has already swapped
                // it for the waiting text.
                this.ButtonsRoot.gameObject.SetActive(true);
            }

            var scoreMenu = MenuManager.ActivateMenuByPrefab<ScoreMenu>(scorePrefab);
            // Gives the score menu a reference back to this result menu.
            scoreMenu.RoundEndMenu = this;

            return scoreMenu;
        }

        private IEnumerator ShowScoreMenuDelayed()
        {
            yield return new WaitForSeconds(2f);

            this.ShowScoreMenu();
        }

        public void CloseScoreMenu()
        {
            var activeMenu = MenuManager.MainWindow.ActiveMenu;
            // When this menu is active there is no score menu on top, so nothing is closed;
            // otherwise, whatever menu is active gets closed.
            if (activeMenu == this)
            {
                return;
            }

            activeMenu.Close();
        }

        private IEnumerator DelayedCloseScoreMenu()
        {
            yield return new WaitForSeconds(5f);

            this.CloseScoreMenu();
        }

        #endregion

        #region Utility methods

        private void UpdateNavigation(bool isChangingState, bool newIsEnabled)
        {
            // Both arrows stay hidden while navigation is off or a tutorial is in progress.
            if (!this.IsNavigationEnabled || TutorialManager.IsTutorialInProgress)
            {
                this.ArrowLeft.gameObject.SetActive(false);
                this.ArrowRight.gameObject.SetActive(false);
                return;
            }

            // A focus change passes in the new state; otherwise, the menu's active state decides.
            // The left arrow shows when results are on top, and the right arrow shows otherwise.
            bool isResultShown = isChangingState ? newIsEnabled : this.gameObject.activeInHierarchy;
            this.ArrowLeft.gameObject.SetActive(isResultShown);
            this.ArrowRight.gameObject.SetActive(!isResultShown);
        }

        #endregion
    }
} // namespace Derby.UI.Menus
