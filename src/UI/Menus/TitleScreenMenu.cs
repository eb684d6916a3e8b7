/*
 * Title screen whose pulsing start button leads to the main menu, going through the name-change
 * menu first when the player has not yet chosen a name.
 */
using DerbyBase.Gameplay;
using DerbyBase.UI.Menus;
using AlvoLor.Gameplay;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using AlvoLor.UI.Components;
using UnityEngine;

namespace Derby.UI.Menus
{
    public class TitleScreenMenu : Menu
    {
        #region Fields

        public NpButton StartButton;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            this.StartButton.onClick.AddListener(OnStartClicked);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Restarted on every enable, so the pulse resumes whenever the title screen is shown
            // again.
            this.StartButton.image.Pulsate(1.5f, float.PositiveInfinity, Vector3.one * 1.25f);
        }

        #endregion

        #region Utility methods

        private static void OnStartClicked()
        {
            // only accept if the name has been chosen

            var playerName = PlayerProfile.Main.PlayerName;

            // An empty name or the default name counts as unchosen; in that case the main menu
            // opens once the name menu closes, however it was closed.
            if (string.IsNullOrEmpty(playerName) ||
                playerName == PlayerProfile.DefaultPlayerName)
            {
                var menu = MenuManager.ActivateMenu<ChangeNameMenu>();
                menu.OnClosed += () => MenuManager.ActivateMenu<MainMenu>();
            }
            else
            {
                MenuManager.ActivateMenu<MainMenu>();
            }
        }

        #endregion
    }
} // namespace Derby.UI.Menus
