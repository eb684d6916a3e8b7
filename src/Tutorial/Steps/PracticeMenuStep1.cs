/*
 * Tutorial step "PM_1", bound to HostMenu, which switches the host menu to practice mode and shows
 * a message pointing at its start button. The pointer's callback closes the message, advances the
 * tutorial and starts a lobby on the selected level with the tutorial game mode instead of a
 * normal one.
 */
using DerbyBase.Tutorial;
using DerbyBase.Tutorial.Steps;
using DerbyBase.UI.Menus.Multiplayer;
using AlvoLor.UI.Menus;
using HostMode = DerbyBase.UI.Menus.Multiplayer.HostMenu.HostMode;

namespace Derby.Tutorial.Steps
{
    /// <summary>
    /// This is step 1 in the normal practice tutorial.
    /// It will trigger the tutorial popup in the start new match menu to appear
    /// </summary>
    public class PracticeMenuStep1 : TutorialStep
    {
        public PracticeMenuStep1() : base("PM_1", typeof(HostMenu)) { }

        public override void OnEnteredContext()
        {
            var hostMenu = GetMenu<HostMenu>();
            hostMenu.Mode = HostMode.Practice;

            var messageBox = ShowMessage();
            // With no message box options, the pointed start button's callback is the way this
            // step moves on.
            messageBox.SetOptions(MessageBox.MessageBoxOptions.None);
            TutorialManager.PointToButton(hostMenu.StartButton, messageBox.ContentRoot, true, OnLevelSelected);
        }

        private void OnLevelSelected()
        {
            if (MessageBox != null)
                MessageBox.Close();

            GoToNextStep();

            var hostMenu = GetMenu<HostMenu>();
            // The lobby uses TutorialGameMode from GameTypeManager, whatever mode the host menu
            // would otherwise pick.
            var gameMode = AlvoLor.Gameplay.GameType.GameTypeManager.GetGameMode<DerbyBase.Gameplay.GameModes.Tutorial.TutorialGameMode>();
            hostMenu.StartLobby(gameMode, hostMenu.SelectedLevel);
        }
    }
}
