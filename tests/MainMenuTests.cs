/*
 * Checks what the main menu scene shows at start and how its buttons, notices and settings steer
 * the player. Each test starts a game with options for first visit, tutorial state, player name
 * and extra settings lines. Results are read from the screen text and the captured console log.
 * Static values such as the disconnect reason, the find-new-match flag and the player profile
 * carry state into a start or across a restart.
 */
using AlvoLor.Billing;
using AlvoLor.Gameplay;
using AlvoLor.Networking;
using Derby.UI;
using Derby.UI.Menus;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void LaterVisitTriesTheAdThenOpensMainMenuOrMatchmaking()
        {
            // A later visit skips the title and tries to show an ad first. With no ad network the
            // log records the failure, and the main menu still opens.
            Assert.StartsWith("== MainMenu ==", TestGame.Start().Screen());
            Assert.Contains("Could not show ad: there is no ad network", TestGame.Log.ToString());

            // The static find-new-match flag sends a restart straight to online matchmaking, and
            // the flag is cleared once it has been used.
            MainMenuManager.FindNewMatch = true;
            Assert.StartsWith("== OnlineMatchMenu ==", TestGame.Restart(firstVisit: false).Screen());
            Assert.False(MainMenuManager.FindNewMatch);
        }

        [Fact]
        public void TutorialInProgressOpensMainMenuWithoutTheAd()
        {
            Assert.StartsWith("== MainMenu ==", TestGame.Start(tutorialDone: false).Screen());
            // The letters "ad" must not appear anywhere in the log, which also rules out any other
            // word that contains them.
            Assert.DoesNotContain("ad", TestGame.Log.ToString());
        }

        [Theory]
        [InlineData(DisconnectReason.HostLostConnection, "The host disconnected.")]
        [InlineData(DisconnectReason.StateDivergenceKick, "You were kicked from the game.")]
        [InlineData(DisconnectReason.None, null)]
        [InlineData(DisconnectReason.QuitApplication, null)]
        public void DisconnectReasonShowsItsNoticeBeforeTheRedirect(DisconnectReason reason, string notice)
        {
            // The reason is set before the start, so the menu sees it as it loads. Reasons with a
            // notice show a message box and reset to None; None and QuitApplication go straight to
            // the main menu.
            Client.DisconnectReason = reason;
            var game = TestGame.Start();
            if (notice == null)
            {
                Assert.StartsWith("== MainMenu ==", game.Screen());
                return;
            }

            Assert.Equal($"== MessageBox ==\n  Disconnected\n  {notice}\n  [OkButton]\n--\n", game.Screen());
            Assert.Equal(DisconnectReason.None, Client.DisconnectReason);
            Assert.StartsWith("== MainMenu ==", game.Do("click OkButton"));
        }

        [Fact]
        public void TitleAsksForANameUntilOneIsChosen()
        {
            // A first visit with the default name shows the title, and Start opens the name menu
            // instead of the main menu.
            var game = TestGame.Start(firstVisit: true, playerName: PlayerProfile.DefaultPlayerName);

            Assert.StartsWith("== ChangeNameMenu ==", game.Do("click StartButton"));
            // A blank name is refused and the name menu stays open.
            Assert.Contains("== ChangeNameMenu ==", game.Do("type NameInputField  ", "click OkButton"));
            Assert.StartsWith("== MainMenu ==", game.Do("type NameInputField Ann", "click OkButton"));

            // Restart defaults to a first visit, so the title shows again. Because the chosen name
            // was kept, Start now goes straight to the main menu.
            Assert.StartsWith("== MainMenu ==", TestGame.Restart().Do("click StartButton"));
            Assert.Equal("Ann", PlayerProfile.Main.PlayerName);
        }

        [Fact]
        public void MainMenuButtonsOpenTheirMenusAndServices()
        {
            var game = TestGame.Start();

            Assert.Contains("  1.0.0\n  Welcome to the derby! Wreck them all", game.Screen());
            // Escape backs out of a menu. A second click on the friend match button hides its
            // sub-buttons again, which is why the check below finds no host button.
            Assert.StartsWith("== OnlineMatchMenu ==", game.Do("click OnlineMatchButton", "key Escape", "click FriendMatchButton", "click FriendMatchButton", "click OnlineMatchButton"));
            Assert.DoesNotContain("HostFriendMatchButton", game.Do("key Escape"));
            Assert.Contains("Private", game.Do("click FriendMatchButton", "click HostFriendMatchButton"));
            Assert.Contains("Singleplayer", game.Do("key Escape", "click PracticeButton"));
            // Join friend match opens its own box over the main menu, and CloseButton dismisses
            // it.
            Assert.Contains("== MainMenu ==", game.Do("key Escape", "click JoinFriendMatchButton"));
            Assert.StartsWith("== GarageMenu ==", game.Do("click CloseButton", "click GarageButton"));
            Assert.StartsWith("== PlayerProfileMenu ==\n  Ann", game.Do("key Escape", "click PlayerProfileButton"));
            Assert.StartsWith("== OptionsMenu ==", game.Do("key Escape", "click OptionsButton"));
            // The buttons are pressed in one run. The test purchase reports IAP failed, and the
            // career, more games and social page buttons leave the log lines checked below.
            Assert.Contains("IAP failed", game.Do("key Escape", "click CareerButton", "click MoreGamesButton", "click FacebookButton", "click TestPurchaseButton"));
            // After the failure box is closed, the remove-ads button is still there.
            Assert.Contains("[RemoveAdsButton]", game.Do("click OkButton", "click RemoveAdsButton"));
            Assert.Contains("Opening https://example.com/derby/career\n", TestGame.Log.ToString());
            Assert.Contains("Analytics event: misc:clicks:moregames\nWarning: Could not show more games", TestGame.Log.ToString());
            Assert.Contains("Opening https://www.facebook.com/ExampleStudio/", TestGame.Log.ToString());

            // Escape on the main menu quits the application.
            game.Do("key Escape");
            Assert.True(Application.HasQuit);
        }

        [Fact]
        public void CompletedAdRemovalHidesTheButtonForGood()
        {
            var game = TestGame.Start();

            // The purchase of the menu's remove-ads product is completed directly through the
            // billing manager, without going through the store screens.
            BillingManager.CompletePurchase(Object.FindObjectOfType<MainMenu>().RemoveAdsProduct);

            Assert.Contains("Purchase completed", game.Screen());
            Assert.DoesNotContain("RemoveAdsButton", game.Screen());
            // The button is still missing after a restart, so the purchase outlives the session.
            Assert.DoesNotContain("RemoveAdsButton", TestGame.Restart(firstVisit: false).Screen());
        }

        [Fact]
        public void NewerVersionShowsTheUpdateNoticeAndYesOpensTheStore()
        {
            // Settings lines go into a settings file that the start reads in place of the shipped
            // assets. A newer version that is not mandatory shows an update notice.
            var game = TestGame.Start(settings: new[] { "latest_version=1.2.0", "update_url=https://example.com/store" });

            Assert.Contains("Update available\n  Update 1.2.0 is available!", game.Screen());
            Assert.DoesNotContain("must be installed", game.Screen());
            game.Do("click YesButton");
            Assert.Contains("Opening https://example.com/store", TestGame.Log.ToString());
            // The optional notice does not block online play.
            Assert.StartsWith("== OnlineMatchMenu ==", game.Do("click OnlineMatchButton"));
            game.Do("key Escape", "click CareerButton");
            // In this run the career button opens no career link.
            Assert.DoesNotContain("Opening https://example.com/derby", TestGame.Log.ToString());
        }

        [Fact]
        public void MandatoryUpdateBlocksEveryOnlinePath()
        {
            // A mandatory newer version adds the must-install line to the notice.
            var game = TestGame.Start(settings: new[] { "latest_version=2.0", "update_mandatory=true" });

            Assert.Contains("must be installed", game.Screen());
            game.Do("click NoButton");
            // Each online button returns to the main menu with the update message. NoButton and a
            // second FriendMatch click put the menu back in the same state for the next pass.
            foreach (var button in new[] { "OnlineMatchButton", "HostFriendMatchButton", "JoinFriendMatchButton" })
            {
                var screen = game.Do("click FriendMatchButton", "click " + button);
                Assert.StartsWith("== MainMenu ==", screen);
                Assert.Contains("You must update to continue playing online.", screen);
                game.Do("click NoButton", "click FriendMatchButton");
            }

            // Practice is still allowed and opens the host menu.
            Assert.StartsWith("== HostMenu ==", game.Do("click PracticeButton"));
        }

        [Fact]
        public void NewsTickerPausesAtBothEnds()
        {
            var game = TestGame.Start();
            var menu = Object.FindObjectOfType<MainMenu>();
            menu.NewsfeedScrollSpeed = 1f;

            // With a speed of 1, the position is near 0.5 at 0.5 s and rests at 1 at 2.4 s. By 4.4
            // s it is back at 0, and at 5.4 s it lies between 0.2 and 0.6, so it paused at 0
            // before moving again.
            game.Do("wait 0.5");
            Assert.InRange(menu.NewsfeedScrollRect.horizontalNormalizedPosition, 0.4f, 0.6f);
            game.Do("wait 1.9");
            Assert.Equal(1f, menu.NewsfeedScrollRect.horizontalNormalizedPosition, 2);
            game.Do("wait 2");
            Assert.Equal(0f, menu.NewsfeedScrollRect.horizontalNormalizedPosition);
            game.Do("wait 1");
            Assert.InRange(menu.NewsfeedScrollRect.horizontalNormalizedPosition, 0.2f, 0.6f);
        }
    }
}
