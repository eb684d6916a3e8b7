/*
 * Drives the game with text commands such as clicks, key presses and timed waits, then checks the
 * menu text, the active scene and shared objects such as the client, server and game state. Each
 * test calls TestGame.Start, so each one gets a new save folder and a new log. The ToLevel steps
 * take the game from the host menu into a running level. Some tests change the server rules
 * between commands, after the first two ToLevel steps and before the waits that play out the
 * round.
 */
using AlvoLor.Networking;
using Derby.UI;
using DerbyBase.Gameplay;
using DerbyBase.Gameplay.GameModes.Derby;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Derby.Tests
{
    public class HostingTests
    {
        /// <summary>
        /// These are two Start clicks and a 5.2 second wait. Tests use them by index so they can
        /// act between the second click and the wait.
        /// </summary>
        private static readonly string[] ToLevel = { "click StartButton", "click StartButton", "wait 5.2" };

        [Fact]
        public void PrivateLobbyCopiesItsIdAndStartsTheLevel()
        {
            var game = TestGame.Start();
            var lobby = game.Do("click FriendMatchButton", "click HostFriendMatchButton", "click StartButton");
            // The lobby id is the name in the client's server info, and the regex below requires
            // exactly six digits.
            var id = Client.Instance.ServerInfo.Name;

            Assert.Matches("^[0-9]{6}$", id);
            // StartsWith fixes the top of the lobby screen: Playstreak 1/3 for the first match,
            // then the id, then its copy button.
            Assert.StartsWith($"== DdmLobbyMenu ==\n  [GarageButton]\n  Playstreak 1/3\n  {id}\n  [CopyLobbyIdButton]\n  [StartButton]", lobby);
            Assert.Contains("Lobby ID copied to clipboard!", game.Do("click CopyLobbyIdButton"));
            Assert.Equal(id, UniPasteBoard.GetClipBoardString());
            // This closes the confirmation box and starts the match; the 5.2 second wait is enough
            // for the Arena check below to pass.
            game.Do("click OkButton", "click StartButton", "wait 5.2");
            Assert.Equal("Arena", Engine.ActiveScene);

            // The clipboard is cleared first, so the equality below proves the pause menu's copy
            // button wrote the id again and the earlier value did not just remain.
            UniPasteBoard.SetClipBoardString("");
            Assert.Contains($"== DerbyPauseMenu ==\n  {id}\n  [CopyLobbyIdButton]", game.Do("click PauseButton", "click CopyLobbyIdButton"));
            Assert.Equal(id, UniPasteBoard.GetClipBoardString());
            // Once the box is closed, Escape also closes the pause menu.
            Assert.DoesNotContain("DerbyPauseMenu", game.Do("click OkButton", "key Escape"));
        }

        [Fact]
        public void RoundsEndWithTheScoreBoardAndTheMatchReturnsToTheLobby()
        {
            var game = TestGame.Start();
            Assert.Contains("== DerbyPauseMenu ==\n  [PauseButton]", game.Do("click PracticeButton", ToLevel[0], ToLevel[1], ToLevel[2], "click PauseButton"));
            // Escape closes the pause menu, and the 20 seconds let the round run to its end.
            game.Do("key Escape", "wait 20");

            // The expected place comes from the game state, so this text matches whatever rank the
            // local player reached. Ties are covered in the last test.
            Assert.Equal("== DerbyMatchResultMenu ==\n  You finished #" + GameState.Instance.GetRankingPosition(GameState.Instance.LocalPlayerState) + "\n  [PauseButton]\n--\n", game.Screen());
            Assert.Contains("Ad not shown", TestGame.Log.ToString());
            // After 5.5 more seconds the scoreboard appears, with the Continue lobby button and an
            // arrow to page past it.
            var board = game.Do("wait 5.5");
            Assert.Contains("[LobbyButton] Continue\n  [ArrowRight]\n== DeathmatchResultMenu ==\n  1. ", board);
            // ArrowRight leaves the deathmatch board and ArrowLeft returns to it.
            Assert.DoesNotContain("DeathmatchResultMenu", game.Do("click ArrowRight"));
            Assert.Contains("DeathmatchResultMenu", game.Do("click ArrowLeft"));

            // Continue plus a 25.5 second wait moves the match to the next level in the rotation,
            // here Quarry.
            game.Do("click LobbyButton", "wait 25.5");
            Assert.Equal("Quarry", Engine.ActiveScene);
            Assert.Contains("Waiting for the server...", game.Do("click LobbyButton", "click ArrowRight"));
            // After 5 seconds the lobby is back with Playstreak 2/3, one step past the first
            // match.
            Assert.StartsWith("== DdmLobbyMenu ==\n  [GarageButton]\n  Playstreak 2/3", game.Do("wait 5"));
        }

        [Fact]
        public void WithoutRotationTheLobbyButtonRestartsTheRound()
        {
            var game = TestGame.Start();
            game.Do("click PracticeButton", ToLevel[0], ToLevel[1]);
            ((DerbyGameRules)Server.Instance.Settings.GameRules).UseLevelRotation = false;

            // With rotation turned off in the server rules, the end-of-round button reads Restart
            // after 31 seconds.
            Assert.Contains("[LobbyButton] Restart", game.Do("wait 31"));
            // Restart leaves only the pause button, keeps the Arena scene and resets the local
            // score to zero.
            Assert.Equal("  [PauseButton]\n--\n", game.Do("click LobbyButton"));
            Assert.Equal("Arena", Engine.ActiveScene);
            Assert.Equal(0, GameState.Instance.LocalPlayerState.Score);
        }

        [Fact]
        public void QuitAndFindNewMatchLeaveTheMatch()
        {
            var game = TestGame.Start();
            // With the default rules the button is missing once this 25.5 second wait has ended
            // the round. Later in this test, with one round per match, the same wait shows it.
            game.Do("click PracticeButton", ToLevel[0], ToLevel[1], ToLevel[2], "wait 25.5");
            Assert.DoesNotContain("FindNewMatchButton", game.Screen());
            Assert.StartsWith("== MainMenu ==", game.Do("click QuitButton", "wait 0.1"));
            // Quitting stops both the network server and the network client.
            Assert.False(NetworkServer.active || NetworkClient.active);

            game.Do("click PracticeButton", ToLevel[0], ToLevel[1]);
            ((DerbyGameRules)Server.Instance.Settings.GameRules).RoundsPerMatch = 1;
            NetworkServer.Shutdown();
            // With one round per match and the server shut down, the finished round offers the
            // find-new-match button, which opens the online match menu.
            Assert.Contains("[FindNewMatchButton]", game.Do(ToLevel[2], "wait 25.5"));
            Assert.StartsWith("== OnlineMatchMenu ==", game.Do("click FindNewMatchButton", "wait 0.1"));
        }

        [Fact]
        public void JoinFriendMatchPastesTheLobbyId()
        {
            // Six digits are put on the clipboard for the paste button to move into the id field.
            UniPasteBoard.SetClipBoardString("123456");
            Assert.Contains("<NetworkIdInputField: 123456>", TestGame.Start().Do("click FriendMatchButton", "click JoinFriendMatchButton", "click PasteLobbyIdButton"));
        }

        [Fact]
        public void LevelRotationWrapsAndEqualScoresShareAPlace()
        {
            TestGame.Start();
            var rules = new DerbyGameRules();
            rules.LevelRotation.Add(new LevelRotationEntry { Level = new AlvoLor.Gameplay.LevelInfo { FileName = "A" } });
            rules.LevelRotation.Add(new LevelRotationEntry { Level = new AlvoLor.Gameplay.LevelInfo { FileName = "B" } });
            var mode = new GameObject().AddComponent<DerbyGameMode>();

            // On a new rules object the first advance gives B and returns the same mode as next.
            // The second advance wraps back to A.
            DerbyGameMode.AdvanceLevelRotation(rules, mode, out var level, out var next);
            Assert.Equal(("B", mode), (level.FileName, next));
            DerbyGameMode.AdvanceLevelRotation(rules, mode, out level, out next);
            Assert.Equal("A", level.FileName);

            var state = mode.gameObject.AddComponent<DerbyGameState>();
            state.Players.AddRange(new[] { new PlayerState { Score = 30 }, new PlayerState { Score = 50 }, new PlayerState { Score = 50 } });
            // Each expected place is one plus the number of higher scores. The 30 has two scores
            // above it, so it gets 3. Each 50 has none, so both get 1 and there is no place 2.
            Assert.Equal(new[] { 3, 1, 1 }, state.Players.ConvertAll(state.GetRankingPosition));
        }
    }
}
