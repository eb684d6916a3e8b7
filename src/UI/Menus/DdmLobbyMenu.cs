/*
 * Lobby menu variant that adds a garage button, a playstreak counter and copying the lobby ID to
 * the system clipboard after the base copy handling.
 */
using Derby.Garage.UI.Menus;
using DerbyBase.Progression.Challenges;
using AlvoLor.UI;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
    public class DdmLobbyMenu : DerbyBase.UI.Menus.Multiplayer.Lobby.DerbyLobbyMenu
    {
        public Button GarageButton;
        public Text ConsecutiveMatchText;

        protected override void Awake()
        {
            base.Awake();
            GarageButton.onClick.AddListener(OnGarageButtonClicked);

            // With 2 consecutive matches and a streak length of 5 the text reads "Playstreak 3/5";
            // it is set once in Awake.
            ConsecutiveMatchText.text = string.Format("Playstreak {0}/{1}", PlaystreakChallenge.ConsecutiveMatches + 1, PlaystreakChallenge.StreakLength);
        }

        private static void OnGarageButtonClicked()
        {
            MenuManager.ActivateMenu<GarageMenu>();
        }

        protected override void OnCopyLobbyIdClicked()
        {
            base.OnCopyLobbyIdClicked();
            UniPasteBoard.SetClipBoardString(LobbyIdText.text);
        }
    }
}
