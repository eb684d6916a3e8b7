/*
 * Drives the garage screen. Selecting or saving a car refreshes the stats panel from the main
 * menu's current car prefab, and a save also flashes a "SELECTED!" banner. Stacking the menu
 * switches to the garage camera animator, and unstacking switches back. While a lobby state
 * exists, each frame updates a status line: either a per-second countdown with a pulse, or a
 * waiting message written once.
 */
using Derby.UI;
using DerbyBase;
using DerbyBase.Actors.Cars.Derby;
using DerbyBase.Garage.UI;
using DerbyBase.UI.Menus;
using AlvoLor.Core;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Derby.Garage.UI.Menus
{
    public class GarageMenu : DerbyMenu
    {
        #region Fields

        public CarStatsPanel CarStatsPanel;

        public CarSelectionPanel CarSelectionPanel;

        public Text SelectedText;
        public Text UpcomingFeaturesText;
        public Text LobbyStatusText;

        private CanvasGroup lobbyStatusCanvasGroup;
        /// <summary>
        /// Holds the last whole-second countdown value written, so the text and its pulse are
        /// redone only when the displayed second changes.
        /// </summary>
        private int prevSecondsLeft;
        /// <summary>
        /// Set once the waiting message is written and cleared while a countdown runs, so the
        /// waiting text is written again if the countdown stops.
        /// </summary>
        private bool isShowingWaitingText;

        #endregion

        #region Computed properties

        /// <summary>
        /// Gets the selected car.
        /// </summary>
        public DerbyCar SelectedCar => MainMenuManager.CarPrefab;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            // The countdown pulse drives the alpha of the canvas group kept here.
            this.lobbyStatusCanvasGroup = this.LobbyStatusText.TryAddComponent<CanvasGroup>();

            this.CarSelectionPanel.OnCarSelected += this.UpdateStatsPanel;
            this.CarSelectionPanel.OnCarSelectionSaved += this.OnCarSelectionSaved;

            // hide the car selected text
            var color = this.SelectedText.color;
            // Starting fully transparent keeps the banner hidden until FadeInOut shows it after a
            // save.
            color.a = 0f;
            this.SelectedText.color = color;

            // pulsate the upcoming features text
            this.UpcomingFeaturesText.Pulsate(1.2f, float.PositiveInfinity, Vector3.one * 1.1f);

            // only show lobby status if connected to one
            this.LobbyStatusText.gameObject.SetActive(LobbyGameState.Instance != null);
        }

        protected override void Update()
        {
            base.Update();

            this.UpdateLobbyStatus();
        }

        public override void OnStacked()
        {
            base.OnStacked();
            MainMenuManager mainMenuManager = AlvoLor.Core.Manager<MainMenuManager>.Instance;
            mainMenuManager.SetMenuCameraAnimator(mainMenuManager.GarageMenuCameraAnimator);
        }

        public override void OnUnstacked()
        {
            base.OnUnstacked();
            MainMenuManager mainMenuManager = AlvoLor.Core.Manager<MainMenuManager>.Instance;
            mainMenuManager.SetMenuCameraAnimator(mainMenuManager.MainMenuCameraAnimator);
        }

        private void OnCarSelectionSaved()
        {
            this.UpdateStatsPanel();

            // briefly show the car selected text
            this.SelectedText.text = $"{this.SelectedCar.name} SELECTED!";
            UiEffects.FadeInOut(this.SelectedText, inDuration: 0.2f, visibleDuration: 0.5f, outDuration: 0.5f,
                scaleFrom: Vector3.one * 3f, scaleTo: Vector3.one);
        }

        private void UpdateStatsPanel()
        {
            // Both selection events route here, and the panel always reads the car from the shared
            // car prefab.
            this.CarStatsPanel.Car = this.SelectedCar;
        }

        #endregion

        #region Utility methods

        private void UpdateLobbyStatus()
        {
            var lobbyState = LobbyGameState.Instance;
            if (lobbyState == null)
            {
                return;
            }

            if (lobbyState.IsMatchStarting)
            {
                this.isShowingWaitingText = false;

                // Rounds up, so 4.3 seconds left shows as 5, and 0 appears only once the start
                // time is reached.
                int secondsLeft = Mathf.CeilToInt(lobbyState.MatchStartTime - NetplayManager.Time);
                if (secondsLeft == this.prevSecondsLeft)
                {
                    return;
                }

                this.prevSecondsLeft = secondsLeft;
                this.LobbyStatusText.text = $"Match starts in <color=orange>{FormatTimeLeft(secondsLeft)}</color>...";

                // Each new second restarts a short pulse: the text pops in from 1.5x scale over
                // 0.15 s, holds for 0.1 s, then fades over 0.6 s.
                var routine = UiEffects.FadeInOut(inDuration: 0.15f, visibleDuration: 0.1f, outDuration: 0.6f,
                    scaleFrom: Vector3.one * 1.5f, scaleTo: Vector3.one, (alpha, scale) =>
                        {
                            this.lobbyStatusCanvasGroup.alpha = alpha;
                            this.LobbyStatusText.rectTransform.localScale = scale;
                        });
                UiManager.StartUiCoroutine(routine, this.LobbyStatusText.gameObject);
            }
            else if (!this.isShowingWaitingText)
            {
                // NetworkServer.active is true on the hosting instance, so the host sees that the
                // match is waiting to start while clients wait for the host.
                this.LobbyStatusText.text = NetworkServer.active ? "Waiting to start match..." : "Waiting for host...";
                this.isShowingWaitingText = true;
            }
        }

        /// <summary>
        /// Formats seconds as m:ss. For example, 75 gives 1:15 and 5 gives 0:05, while -3 gives
        /// 0:00 because minutes truncate toward zero and seconds are clamped at 0.
        /// </summary>
        private static string FormatTimeLeft(float timeLeft)
        {
            int minutes = (int)timeLeft / 60;
            int seconds = Mathf.Max(Mathf.CeilToInt(timeLeft % 60), 0);
            // Carries a rounded-up 60 into the minutes so the output never shows :60.
            if (seconds == 60)
            {
                seconds = 0;
                minutes++;
            }

            return $"{minutes}:{seconds:00}";
        }

        #endregion
    }
} // namespace Derby.Garage.UI.Menus
