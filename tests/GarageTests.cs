/*
 * Each test starts the game through TestGame, drives it with text commands ("click" a named
 * button, "wait" a number of seconds, "key" a key), and checks the screen text that Do returns.
 * Between the steps, the tests read and change state directly through MainMenuManager,
 * DerbyPlayerProfile, CarSelectionPanel and LobbyGameState. TestGame.Restart(firstVisit: false)
 * starts the game again over the saved profile, which checks what persists.
 */
using AlvoLor.Analytics;
using Derby.Garage.UI;
using Derby.UI;
using DerbyBase.Garage;
using DerbyBase.Progression;
using AlvoLor.Networking.Lobby;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    public class GarageTests
    {
        [Fact]
        public void GarageBrowsesAndSavesACar()
        {
            var game = TestGame.Start();
            var manager = MainMenuManager.Instance;
            var firstCar = MainMenuManager.CarInstance;

            Assert.Contains("Rustbucket\n  [PreviousButton]\n  [NextButton]\n  [SelectCarButton] (faded)", game.Do("click GarageButton"));
            Assert.Equal(manager.GarageMenuCameraAnimator, manager.MenuCameraAnimator);
            Assert.Contains("Bulldozer\n  [PreviousButton]\n  [NextButton]\n  [SelectCarButton]\n", game.Do("click NextButton"));
            // The earlier car compares equal to null because browsing destroyed it, and a
            // destroyed object equals null under the stub's == operator.
            Assert.True(firstCar == null && MainMenuManager.CarInstance.name == "Bulldozer");
            Assert.False(MainMenuManager.CarInstance.NetworkIdentity.enabled);
            // The wait of 0.3 seconds gives the selection message time to appear after the click.
            Assert.Contains("[SelectCarButton] (faded)\n  Bulldozer SELECTED!", game.Do("click SelectCarButton", "wait 0.3"));
            Assert.Equal("bulldozer", AnalyticsManager.Dimensions[1]);
            Assert.Contains("Hotrod", game.Do("click NextButton"));

            Assert.StartsWith("== MainMenu ==", game.Do("key Escape"));
            Assert.Equal(manager.MainMenuCameraAnimator, manager.MenuCameraAnimator);
            Assert.Equal("Bulldozer", MainMenuManager.CarPrefab.name);
            // Restarting as a returning player checks that the saved car, rather than the default
            // one, is spawned.
            TestGame.Restart(firstVisit: false);
            Assert.Equal("Bulldozer", MainMenuManager.CarInstance.name);
        }

        [Fact]
        public void CarouselStartsAtTheSavedCarAndIgnoresOtherIndexes()
        {
            TestGame.Start();
            // The profile is saved with the car at index 2, and the test expects that car to be
            // Hotrod when the carousel opens.
            DerbyPlayerProfile.Instance.SelectedCar = CarManager.GetCars()[2];
            DerbyPlayerProfile.Instance.Save();
            var game = TestGame.Restart(firstVisit: false);

            Assert.Contains("Hotrod\n  [PreviousButton]", game.Do("click GarageButton"));
            var panel = Object.FindObjectOfType<CarSelectionPanel>();
            // Both calls are expected to have no effect: after Next and then Previous, the
            // carousel is back on Hotrod.
            panel.SetSelectedCar(3);
            panel.SetCarIndex(-1);
            Assert.Contains("Hotrod\n  [PreviousButton]", game.Do("click NextButton", "click PreviousButton"));
        }

        [Fact]
        public void MenuCameraPlaysAnotherClipAt95Percent()
        {
            var game = TestGame.Start();
            var animator = MainMenuManager.Instance.MainMenuCameraAnimator;
            int changes = 0;
            // 400 steps of 0.05 seconds simulate 20 seconds of play. Whenever the clip changes,
            // its normalized time just before that step must have been between 0.93 and 0.95.
            for (int i = 0; i < 400; i++)
            {
                var clip = animator.CurrentAnimationClip;
                float before = animator.Animation[clip.name].normalizedTime;
                game.Run("wait 0.05");
                if (animator.CurrentAnimationClip != clip)
                {
                    changes++;
                    Assert.InRange(before, 0.93f, 0.95f);
                }
            }

            Assert.InRange(changes, 3, 4);
            // RemoveRange(1, 2) needs at least three clips. It removes the second and third, and
            // the test then expects the random pick to land on the first clip.
            animator.AnimationClips.RemoveRange(1, 2);
            animator.PlayRandomClip(false);
            Assert.Equal(animator.AnimationClips[0], animator.CurrentAnimationClip);
        }

        [Fact]
        public void GarageInALobbyShowsTheCountdown()
        {
            var game = TestGame.Start();
            // With no countdown set, the garage shows the waiting message.
            Assert.Contains("Waiting to start match...", game.Do("click PracticeButton", "click StartButton", "click GarageButton"));
            LobbyGameState.Instance.CountdownTime = 125f;
            // 125 seconds shows as 2:05. After 1 more second it is 2:04, and after 64 more, 125 −
            // 1 − 64 = 60 gives 1:00.
            Assert.Contains("Match starts in 2:05...", game.Do("key Escape", "click StartButton", "click GarageButton"));
            Assert.Contains("Match starts in 2:04...", game.Do("wait 1"));
            Assert.Contains("Match starts in 1:00...", game.Do("wait 64"));
        }
    }
}
