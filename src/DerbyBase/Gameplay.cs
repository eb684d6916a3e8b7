using System.Collections.Generic;
using System.Linq;
using AlvoLor.Gameplay;
using AlvoLor.Networking;
using AlvoLor.UI;
using DerbyBase.Progression.Challenges;
using DerbyBase.UI.Menus;
using DerbyBase.UI.Menus.Multiplayer.Lobby;
using DerbyBase.UI.Menus.RoundEnd;
using UnityEngine;
using UnityEngine.UI;

namespace DerbyBase.Gameplay
{
    public class PlayerState
    {
        public string Name;
        public int Score;
        public bool IsHuman;
    }

    /// <summary>
    /// The players of the match and their scores.
    /// </summary>
    public class GameState : MonoBehaviour
    {
        public static GameState Instance { get; private set; }

        /// <summary>
        /// Negative until the match is over.
        /// </summary>
        public float ReturnToLobbyTime = -1f;

        public List<PlayerState> Players { get; } = new List<PlayerState>();

        public List<PlayerState> HumanPlayers => Players.Where(p => p.IsHuman).ToList();

        public PlayerState LocalPlayerState => Players.First(p => p.IsHuman);

        protected virtual void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// 1 for the best score; players with the same score share a place.
        /// </summary>
        public int GetRankingPosition(PlayerState player)
        {
            return 1 + Players.Count(p => p.Score > player.Score);
        }

        public ScoreMenu GetScoreMenuPrefab()
        {
            return MenuManager.GetPrefab<ScoreMenu>();
        }
    }
}

namespace DerbyBase.Gameplay.GameModes.Derby
{
    public class DerbyGameState : GameState
    {
        public bool IsAutoDisconnecting;
    }

    public class LevelRotationEntry
    {
        public LevelInfo Level;
        public GameMode GameMode;
    }

    public class DerbyGameRules : GameRules
    {
        public bool UseLevelRotation;
        public List<LevelRotationEntry> LevelRotation = new List<LevelRotationEntry>();
        public int LevelRotationIndex;
        public int RoundsPerMatch = 3;
        public float RoundTime = 60f;

        /// <summary>
        /// Rounds of the current match, counted across the levels of the rotation.
        /// </summary>
        public int RoundsPlayed;
    }

    /// <summary>
    /// Runs the rounds of a match on the server. The driving is a stand-in: each second a random
    /// player scores a hit, and the round ends when its time is up.
    /// </summary>
    public class DerbyGameMode : GameMode
    {
        private const int BotCount = 3;
        private const int HitScore = 10;
        private const float ReturnToLobbyDelay = 10f;

        private float roundEndTime;
        private float nextHitTime;
        private bool isRoundRunning;

        public static DerbyGameMode Instance { get; private set; }

        protected virtual bool IsMatchEnding => true;

        private static DerbyGameRules Rules => (DerbyGameRules)Server.Instance.Settings.GameRules;

        protected virtual void Awake()
        {
            Instance = this;
        }

        protected virtual void Start()
        {
            var players = GameState.Instance.Players;
            players.Add(new PlayerState { Name = PlayerProfile.Main.PlayerName, IsHuman = true });
            for (int i = 1; i <= BotCount; i++)
            {
                players.Add(new PlayerState { Name = "Bot " + i });
            }

            StartRound();
        }

        /// <summary>
        /// Starts a new round on the same level, with the menus closed.
        /// </summary>
        public void StartRound()
        {
            MenuManager.CloseAllMenus();
            GameState.Instance.Players.ForEach(p => p.Score = 0);
            GameState.Instance.ReturnToLobbyTime = -1f;
            roundEndTime = Time.time + Rules.RoundTime;
            nextHitTime = Time.time + 1f;
            isRoundRunning = true;
        }

        protected virtual void Update()
        {
            var gameState = GameState.Instance;
            if (isRoundRunning)
            {
                if (Time.time >= nextHitTime)
                {
                    nextHitTime = Time.time + 1f;
                    gameState.Players[Random.Range(0, gameState.Players.Count)].Score += HitScore;
                }

                if (Time.time >= roundEndTime)
                {
                    EndRound();
                }
            }
            else if (gameState.ReturnToLobbyTime >= 0f && Time.time >= gameState.ReturnToLobbyTime)
            {
                ReturnToLobby();
            }
        }

        /// <summary>
        /// After the last round of the match the return to the lobby is scheduled.
        /// </summary>
        private void EndRound()
        {
            isRoundRunning = false;
            var rules = Rules;
            if (IsMatchEnding && ++rules.RoundsPlayed >= rules.RoundsPerMatch)
            {
                GameState.Instance.ReturnToLobbyTime = Time.time + ReturnToLobbyDelay;
            }

            MenuManager.ActivateMenu<RoundEndMenu>();
        }

        private void ReturnToLobby()
        {
            GameState.Instance.ReturnToLobbyTime = -1f;
            Rules.RoundsPlayed = 0;
            PlaystreakChallenge.CompleteMatch();
            Server.Instance.ChangeScene(NetplayManager.MainMenuScene, () => MenuManager.ActivateMenu<DerbyLobbyMenu>());
        }

        /// <summary>
        /// The next level and mode of the rotation, back to the first after the last; an entry with
        /// no mode keeps the current one.
        /// </summary>
        public static void AdvanceLevelRotation(DerbyGameRules rules, GameMode currentMode, out LevelInfo level, out GameMode mode)
        {
            rules.LevelRotationIndex = (rules.LevelRotationIndex + 1) % rules.LevelRotation.Count;
            var entry = rules.LevelRotation[rules.LevelRotationIndex];
            level = entry.Level;
            mode = entry.GameMode != null ? entry.GameMode : currentMode;
        }
    }
}

namespace DerbyBase.Gameplay.GameModes.Tutorial
{
    /// <summary>
    /// The derby of the tutorial: its match does not end by itself.
    /// </summary>
    public class TutorialGameMode : DerbyBase.Gameplay.GameModes.Derby.DerbyGameMode
    {
        protected override bool IsMatchEnding => false;
    }
}

namespace DerbyBase.Gameplay.GameModes.Deathmatch.Menus
{
    public class DeathmatchResultMenu : ScoreMenu
    {
        public RectTransform MainBox;
    }
}

namespace DerbyBase.Gameplay.GameModes.Derby.Hud
{
    /// <summary>
    /// The in-game HUD; its pause button opens the pause menu.
    /// </summary>
    public class DerbyHudPart : MonoBehaviour
    {
        public Button PauseButton;

        protected virtual void Awake()
        {
            PauseButton.onClick.AddListener(() => MenuManager.ActivateMenu<PauseMenu>());
        }
    }
}
