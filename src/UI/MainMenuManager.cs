/*
 * Runs the main menu scene: it spawns a display copy of the selected car, plays a random looping
 * music clip, drives the active camera animator and picks the first menu to open. On start it
 * either shows a message explaining why the last network session ended, or redirects straight
 * away; closing that message also redirects. A redirect opens the title screen on the first visit
 * of a run, the main menu during a tutorial, and otherwise tries an ad before opening the main
 * menu or the online match menu. hasCompletedRedirect keeps the ad-closed handler, the delay
 * coroutine and the direct path from finishing the redirect twice.
 */
namespace Derby.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using Derby.UI.Menus;
    using DerbyBase.Actors.Cars.Derby;
    using DerbyBase.Progression;
    using DerbyBase.Tutorial;
    using DerbyBase.UI.Menus;
    using AlvoLor.Ads;
    using AlvoLor.Audio;
    using AlvoLor.Core;
    using AlvoLor.Networking;
    using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;
    using AlvoLor.UI;
    using AlvoLor.UI.Menus;
    using UnityEngine;
    using UnityEngine.Analytics;
    using UnityEngine.Networking;
    using Car = AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Car;

    public class MainMenuManager : Manager<MainMenuManager>
    {
        /// <summary>
        /// Ad placement name passed to AdManager.ShowAd in Redirect.
        /// </summary>
        private const string MainMenuAdName = "main_menu";

        #region Inspector

        public Transform CarSpawnPoint;

        /// <summary>
        /// The static setter routes through SetCarPrefab, so assigning a prefab also replaces the
        /// displayed instance.
        /// </summary>
        public static DerbyCar CarPrefab
        {
            get { return Instance.carPrefab; }
            set { SetCarPrefab(value); }
        }

        public static DerbyCar CarInstance
        {
            get { return Instance.carInstance; }
            private set { Instance.carInstance = value; }
        }

        /// <summary>
        /// carPrefab is the chosen prefab and carInstance the scene copy spawned from it;
        /// SetCarPrefab keeps the two in step.
        /// </summary>
        private DerbyCar carPrefab;
        private DerbyCar carInstance;

        #endregion

        #region Private fields

        /// <summary>
        /// Static, so it outlives this manager and the title screen is shown once per run rather
        /// than on every visit to the menu scene.
        /// </summary>
        private static bool hasTitleScreenBeenShown;

        public List<AudioClip> MusicClips;

        #endregion

        #region Unity methods

        protected override void AwakeManager()
        {
            base.AwakeManager();

            var selectedCar = DerbyPlayerProfile.Instance.SelectedCar;
            // Spawns the display car during Awake; StartManager then activates carInstance and
            // relies on it having been created here.
            SetCarPrefab(selectedCar);

            if (MusicClips.Count > 0) {
                // Random.Range with ints excludes the upper bound, so with 3 clips it picks index
                // 0, 1 or 2.
                var clip = MusicClips[Random.Range(0, MusicClips.Count)];

                var source = AudioManager.PlayClip2D(clip, loop: true);
                var categorizer = source.TryAddComponent<AudioCategorizer>();
                // Tags the looping source as Music so it is treated in that audio category.
                categorizer.Category = AlvoLor.Audio.AudioCategory.Music;
            }
        }

        protected override void StartManager()
        {
            carInstance.gameObject.SetActive(true);
            SetMenuCameraAnimator(MainMenuCameraAnimator);

            // When a disconnect message is shown, Redirect waits until the player closes it.
            var disconnectMessageShown = ShowDisconnectMessage();
            if (!disconnectMessageShown)
            {
                Redirect();
            }
        }

        protected virtual void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable so the static event never calls into
            // a disabled or destroyed manager.
            AdManager.OnAdClosed += OnAdClosed;
        }

        protected virtual void OnDisable()
        {
            AdManager.OnAdClosed -= OnAdClosed;
        }

        #endregion

        /// <summary>
        /// Any ad closing, whatever its placement, finishes the redirect.
        /// </summary>
        private void OnAdClosed(AlvoLor.Ads.AdPlacement adPlacement)
        {
            CompleteRedirect();
        }

        private void OnDisconnectMessageBoxClosed()
        {
            Redirect();
        }

        private bool ShowDisconnectMessage()
        {
            // QuitApplication and None are not reported to the player.
            if (!HasDisconnectReason())
            {
                return false;
            }

            // Still connected as client or server, so the session has not actually ended and no
            // message is shown.
            if (NetworkClient.active || NetworkServer.active)
            {
                return false;
            }

            string disconnectReason;
            switch (Client.DisconnectReason)
            {
                case DisconnectReason.HostLostConnection:
                    disconnectReason = "The host disconnected.";
                    break;
                case DisconnectReason.StateDivergenceKick:
                    disconnectReason = "You were kicked from the game.";
                    break;
                case DisconnectReason.ManualDisconnect:
                    disconnectReason = "You paused the game during gameplay.";
                    break;
                default:
                    disconnectReason = "You were disconnected due to a network problem.";
                    break;
            }

            // Closing the box leads to Redirect through OnDisconnectMessageBoxClosed.
            var messageBox = MenuManager.ActivateMessageBox("Disconnected", disconnectReason, MessageBox.MessageBoxOptions.OkButton);
            messageBox.OnClosed += OnDisconnectMessageBoxClosed;

            // Reset disconnect reason to prevent the message box from coming back the next time the user visits the main menu
            Client.DisconnectReason = DisconnectReason.None;

            return true;
        }

        private static bool HasDisconnectReason()
        {
            return Client.DisconnectReason != DisconnectReason.QuitApplication
                   && Client.DisconnectReason != DisconnectReason.None;
        }

        private void Redirect()
        {
            // No menu change while a network client or server is running.
            if (NetworkClient.active || NetworkServer.active)
            {
                return;
            }

            if (!hasTitleScreenBeenShown)
            {
                MenuManager.ActivateMenu<TitleScreenMenu>();
                hasTitleScreenBeenShown = true;
            }
            else if (TutorialManager.IsTutorialInProgress)
            {
                // Prevents new menu to hide the tutorial messages
                MenuManager.ActivateMenu<MainMenu>();
            }
            else
            {
                Debug.Log("Showing main menu ad...");
                string errorMessage;
                // Background music is not restarted after the ad, as the menu music is already
                // playing.
                var showedAd = AdManager.ShowAd(MainMenuAdName, out errorMessage, restartBackgroundMusic: false);
                if (!showedAd)
                {
                    Debug.LogFormat("Could not show ad: {0}", errorMessage);
                }

                // If CompleteRedirect already ran, through OnAdClosed or an earlier redirect,
                // nothing more is started.
                if (hasCompletedRedirect)
                {
                    return;
                }

                if (showedAd)
                {
                    // With an ad showing, MainMenu is opened after one second unless the redirect
                    // completes first; the ad closing later still calls CompleteRedirect.
                    StartCoroutine(CompleteRedirectDelayed());
                }
                else
                {
                    CompleteRedirect();
                }
            }
        }

        private IEnumerator CompleteRedirectDelayed()
        {
            yield return new WaitForSeconds(1);

            // The coroutine only activates MainMenu and does not set hasCompletedRedirect, so a
            // later CompleteRedirect still runs and finds MainMenu already active unless
            // FindNewMatch is set.
            if (hasCompletedRedirect)
            {
                yield break;
            }

            MenuManager.ActivateMenu<MainMenu>();
        }

        private void CompleteRedirect()
        {
            if (hasCompletedRedirect)
            {
                return;
            }

            hasCompletedRedirect = true;

            // FindNewMatch is a one-shot request: it is cleared here so the online match menu
            // opens only once.
            if (FindNewMatch)
            {
                FindNewMatch = false;
                MenuManager.ActivateMenu<OnlineMatchMenu>();
            }
            else
            {
                var window = MenuManager.MainWindow;

                // Avoids reactivating MainMenu when the delayed coroutine has already opened it.
                if (window != null && window.ActiveMenu is MainMenu)
                {
                    return;
                }

                MenuManager.ActivateMenu<MainMenu>();
            }
        }

        #region Car instance management

        /// <summary>
        /// Reassigning the same prefab is a no-op. Otherwise the old display car is destroyed and a
        /// new one is spawned at CarSpawnPoint with its NetworkIdentity, StateSynchronizer and
        /// engine audio turned off, since it is only shown in the menu.
        /// </summary>
        public static void SetCarPrefab(DerbyCar newCarPrefab)
        {
            if (newCarPrefab == Instance.carPrefab)
            {
                return;
            }

            DestroyCarInstance();

            Instance.carPrefab = newCarPrefab;

            CarInstance = Instantiate(CarPrefab, Instance.CarSpawnPoint.position, Instance.CarSpawnPoint.rotation);
            CarInstance.NetworkIdentity.enabled = false;
            CarInstance.GetComponent<AlvoLor.Networking.StateSyncing.StateSynchronizer>().enabled = false;

            CarAudio carAudio = CarInstance.CarAudio;
            if (carAudio != null)
            {
                carAudio.SetEngineAudioEnabled(false);
            }
        }

        /// <summary>
        /// Reverts the displayed car to the profile's saved car, e.g. after browsing cars without
        /// saving.
        /// </summary>
        public static void ResetCar()
        {
            SetCarPrefab(DerbyPlayerProfile.Instance.SelectedCar);
        }

        private static void DestroyCarInstance()
        {
            if (CarInstance == null)
            {
                return;
            }

            // Unity's Destroy takes effect at the end of the frame, so the old car can still be
            // seen during the current one.
            Destroy(CarInstance.gameObject);
        }

        #endregion

        #region Camera Animator

        public MenuCameraAnimator MainMenuCameraAnimator;
        public MenuCameraAnimator GarageMenuCameraAnimator;

        private MenuCameraAnimator menuCameraAnimator;
        public MenuCameraAnimator MenuCameraAnimator
        {
            get { return menuCameraAnimator; }
            set { SetMenuCameraAnimator(value); }
        }

        /// <summary>
        /// Deactivates the previous animator's object before activating the new one, so one camera
        /// animation drives the main camera at a time. If the new object was inactive, activating
        /// it runs MenuCameraAnimator.OnEnable, which already starts a random clip; the call below
        /// then picks another clip, different whenever there are two or more.
        /// </summary>
        public void SetMenuCameraAnimator(MenuCameraAnimator animator)
        {
            if (menuCameraAnimator != null)
            {
                menuCameraAnimator.gameObject.SetActive(false);
            }

            menuCameraAnimator = animator;

            if (menuCameraAnimator != null)
            {
                menuCameraAnimator.gameObject.SetActive(true);
                menuCameraAnimator.PlayRandomClip(false, 0.3f);
            }
        }

		#endregion

		/// <summary>
		/// Static request for the online match menu, read and cleared in CompleteRedirect.
		/// </summary>
		public static bool FindNewMatch;
		/// <summary>
		/// Per instance, so each newly loaded menu scene can complete one redirect.
		/// </summary>
		private bool hasCompletedRedirect;

        /// <summary>
        /// Returns false so this manager is not treated as persistent.
        /// </summary>
        public override bool IsPersistentManager()
        {
            return false;
        }
	}
}
