/*
 * Follows the tutorial from an unfinished state. The practice step forces practice mode, shows a
 * guiding box and starts a tutorial game mode. The round-end steps lead through a chain of boxes
 * to the quit button, after which the tutorial no longer counts as in progress.
 */
using AlvoLor.Networking;
using DerbyBase.Gameplay;
using DerbyBase.Gameplay.GameModes.Tutorial;
using DerbyBase.Tutorial;
using Xunit;

namespace Derby.Tests
{
    public class TutorialTests
    {
        [Fact]
        public void PracticeStepForcesPracticeAndStartsTheTutorialLobby()
        {
            var game = TestGame.Start(tutorialDone: false);

            // Even the host-friend-match path lands on the practice host menu, with the tutorial
            // box pointing at Start.
            var screen = game.Do("click FriendMatchButton", "click HostFriendMatchButton");
            Assert.Contains("Practice\n  Arena\n== MessageBox ==\n  Practice\n  Choose a level, then press Start to begin a practice match.\n  [StartButton] Press here\n--", screen);
            // NextLevelButton moves the choice from Arena to Quarry, which the scene check below
            // expects.
            Assert.StartsWith("== DdmLobbyMenu ==", game.Do("click NextLevelButton", "click StartButton"));
            Assert.IsType<TutorialGameMode>(Server.Instance.Settings.GameMode);
            Assert.Equal("Quarry", Server.Instance.Settings.Scene);
        }

        [Theory]
        [InlineData(1000, "You won!")]
        [InlineData(-1000, "Level progress")]
        public void RoundEndStepsLeadToQuitAndEndTheTutorialForGood(int lead, string firstBox)
        {
            var game = TestGame.Start(tutorialDone: false);
            game.Do("click PracticeButton", "click StartButton", "click StartButton", "wait 10");
            // Adding 1000 puts the local player far ahead, so the win box shows. Subtracting 1000
            // skips it and opens the level progress box first.
            GameState.Instance.LocalPlayerState.Score += lead;

            Assert.Contains(firstBox, game.Do("wait 16.5"));
            // Only the winning case has the extra box to click past.
            if (lead > 0)
            {
                Assert.Contains("--> LevelProgressionBox", game.Do("click OkButton", "wait 0.1"));
            }

            var later = game.Do("wait 11");
            // While these boxes show, neither the scoreboard arrows nor the deathmatch board
            // appears.
            Assert.DoesNotContain("Arrow", later);
            Assert.DoesNotContain("Deathmatch", later);
            Assert.Contains("--> ChallengesBox", game.Do("click OkButton", "wait 0.1"));
            Assert.Contains("== DeathmatchResultMenu ==", game.Do("click OkButton", "wait 0.1"));
            Assert.Contains("--> MainBox", game.Screen());
            Assert.Contains("Level up", game.Do("click OkButton", "wait 0.1"));
            Assert.Contains("Press Quit to go back to the main menu.\n  [QuitButton] Press here\n", game.Do("click OkButton", "wait 0.1"));
            Assert.StartsWith("== MainMenu ==", game.Do("click QuitButton", "wait 0.1"));

            // The flag stays false after a restart, so finishing the tutorial is saved.
            TestGame.Restart(firstVisit: false);
            Assert.False(TutorialManager.IsTutorialInProgress);
        }
    }
}
