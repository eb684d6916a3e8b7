/*
 * Extends the pause menu so that, in a private lobby, it shows the server's name as the lobby ID
 * and lets the player copy it to the clipboard, followed by a confirmation message.
 */
using UnityEngine;
using UnityEngine.UI;

using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using DerbyBase.Actors.Cars.Derby;
using DerbyBase.UI.Menus;

namespace Derby.Garage.UI.Menus
{
    public class DerbyPauseMenu : PauseMenu
    {
        #region Fields

        public RectTransform LobbyIdBox;

        public Text LobbyIdText;

        public Button CopyLobbyIdButton;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            var info = Client.Instance.ServerInfo;
            // The ID box appears only for private servers, and the copy listener is registered
            // only then, so in public games the button is never wired.
            this.LobbyIdBox.gameObject.SetActive(info.IsPrivate);
            if (info.IsPrivate)
            {
                this.LobbyIdText.text = info.Name;
                this.CopyLobbyIdButton.onClick.AddListener(OnCopyLobbyIdButtonClicked);
            }
        }

        private static void OnCopyLobbyIdButtonClicked()
        {
            var info = Client.Instance.ServerInfo;

            UniPasteBoard.SetClipBoardString(info.Name);
            MenuManager.ActivateMessageBox(string.Empty, "Lobby ID copied to clipboard!", MessageBox.MessageBoxOptions.OkButton);
        }

        #endregion
    }
} // namespace Derby.Garage.UI.Menus
