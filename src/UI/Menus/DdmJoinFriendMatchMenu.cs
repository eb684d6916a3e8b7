/*
 * Join-friend menu whose paste button fills the lobby ID field from the system clipboard through
 * UniPasteBoard.
 */
namespace Derby.UI.Menus
{
    public class DdmJoinFriendMatchMenu : DerbyBase.UI.Menus.Multiplayer.JoinFriendMatchMenu
    {
        protected override void OnPasteLobbyIdClicked()
        {
            NetworkIdInputField.text = UniPasteBoard.GetClipBoardString();
        }
    }
}
