using DerbyBase.Gameplay.GameModes.Derby;
using DerbyBase.Tutorial;
using DerbyBase.Tutorial.Steps;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    using Derby.UI.Menus;

    /// <summary>
    /// This is step 1 in the roundEndMenu tutorial.
    /// It will trigger the tutorial popup in the round end menu
    /// </summary>
    public class RoundEndMenuStep1 : TutorialStep
    {
        public RoundEndMenuStep1() : base("REM_1", typeof(DerbyBase.UI.Menus.RoundEnd.RoundEndMenu)) { }

        public override void OnEnteredContext()
        {
            var gameState = DerbyGameState.Instance;
            var localPlayerState = gameState.LocalPlayerState;
            var rankingPosition = gameState.GetRankingPosition(localPlayerState);
            // Any ranking below first place skips this popup and moves straight to the next step.
            var isBelowFirstPlace = rankingPosition > 1;
            if (isBelowFirstPlace)
            {
                GoToNextStep();
            }
            else
            {
                var messageBox = ShowMessage();
                messageBox.OnOkClicked += GoToNextStep;
            }
        }

    }

    /// <summary>
    /// This is step 2 in the roundEndMenu tutorial.
    /// It will trigger the tutorial popup for introducing the new XP star box
    /// </summary>
    public class RoundEndMenuStep2 : TutorialStep
    {
        /// <summary>
        /// Bound to the match result menu, so the popup waits until that menu is active.
        /// </summary>
        public RoundEndMenuStep2() : base("REM_2", typeof(DerbyMatchResultMenu)) { }

        public override void OnEnteredContext()
        {
            var resultMenu = GetMenu<DerbyMatchResultMenu>();

            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
            // Highlights the level progression box for as long as the popup is open.
            TutorialManager.PointToObject(resultMenu.LevelProgressionBox, messageBox.ContentRoot);
        }
    }

    /// <summary>
    /// This is step 3 in the roundEndMenu tutorial.
    /// It will trigger the tutorial popup for telling about the complete the selected challenge reward
    /// </summary>
    public class RoundEndMenuStep3 : TutorialStep
    {
        public RoundEndMenuStep3() : base("REM_3", typeof(DerbyMatchResultMenu)) { }

        public override void OnEnteredContext()
        {
            var resultMenu = GetMenu<DerbyMatchResultMenu>();

            var messageBox = ShowMessage();
            // Pressing OK does more than advance, because the result menu has to move on to the
            // score view.
            messageBox.OnOkClicked += OnOkButtonClicked;
            TutorialManager.PointToObject(resultMenu.ChallengesBox, messageBox.ContentRoot);
        }

        void OnOkButtonClicked()
        {
            // Advances first, so the step is already switched when the menu changes to the score
            // view.
            GoToNextStep();

            var resultMenu = GetMenu<DerbyMatchResultMenu>();
            // ForceDone runs before ShowScoreMenu, so the result screen is marked finished before
            // the score menu opens.
            resultMenu.ForceDone();
            resultMenu.ShowScoreMenu();
        }
    }

    /// <summary>
    /// This is step 4 in the roundEndMenu tutorial.
    /// It will trigger the tutorial popup for telling about the signal for done all the challenges
    /// </summary>
    public class RoundEndMenuStep4 : TutorialStep
    {
        /// <summary>
        /// This step and the two after it are bound to the deathmatch result menu, not to the derby
        /// result menu.
        /// </summary>
        public RoundEndMenuStep4() : base("REM_4", typeof(DerbyBase.Gameplay.GameModes.Deathmatch.Menus.DeathmatchResultMenu)) { }

        public override void OnEnteredContext()
        {
            var resultMenu = GetMenu<DerbyBase.Gameplay.GameModes.Deathmatch.Menus.DeathmatchResultMenu>();

            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
            // Highlights the main box of the deathmatch result menu.
            TutorialManager.PointToObject(resultMenu.MainBox, messageBox.ContentRoot);
        }
    }

    /// <summary>
    /// This is step 5 in the roundEndMenu tutorial.
    /// It will trigger the tutorial popup for telling about we have triggered the level up
    /// </summary>
    public class RoundEndMenuStep5 : TutorialStep
    {
        public RoundEndMenuStep5() : base("REM_5", typeof(DerbyBase.Gameplay.GameModes.Deathmatch.Menus.DeathmatchResultMenu)) { }

        public override void OnEnteredContext()
        {
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
        }
    }

    /// <summary>
    /// This is step 6 in the roundEndMenu tutorial.
    /// It will open up for the QUIT button on top of the round end box
    /// </summary>
    public class RoundEndMenuStep6 : TutorialStep
    {
        public RoundEndMenuStep6() : base("REM_6", typeof(DerbyBase.Gameplay.GameModes.Deathmatch.Menus.DeathmatchResultMenu)) { }

        public override void OnEnteredContext()
        {
            var resultMenu = GetMenu<DerbyBase.Gameplay.GameModes.Deathmatch.Menus.DeathmatchResultMenu>();
            // The cast throws if the result menu's RoundEndMenu is not a DerbyMatchResultMenu.
            var roundEnd = (DerbyMatchResultMenu)resultMenu.RoundEndMenu;
            var quitButton = roundEnd.QuitButton;

            var messageBox = ShowMessage();
            // With no OK button, pressing the highlighted quit button is the only way to end this
            // step.
            messageBox.SetOptions(MessageBox.MessageBoxOptions.None);

            TutorialManager.PointToButton(quitButton, messageBox.ContentRoot, true, () =>
            {
                GoToNextStep();
                // The highlight captures the click, so the quit button's own submit is called here
                // after the step advances.
                quitButton.OnSubmit(null);
            });
        }
    }
}
