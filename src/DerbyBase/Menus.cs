/*
 * Derby menus built on Menu: hosting, joining a friend, the lobby, the round end and score board,
 * plus a toggle for child objects. HostMenu cycles through the game type's levels; Start hosts the
 * derby mode on the chosen level and opens the lobby. The lobby reads the client's server info to
 * show a private lobby ID. It shows the start button only while a server is active, and leaving it
 * disconnects. The round end menu shows the local player's place and, after SequenceTime, calls
 * ForceDone, which runs OnDone at most once.
 */
using System.Collections;
using System.Linq;
using AlvoLor.Gameplay;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using DerbyBase.Gameplay;
using DerbyBase.Gameplay.GameModes.Derby;
using DerbyBase.UI.Menus.Multiplayer.Lobby;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DerbyBase.UI.Menus
{
    public class DerbyMenu : Menu
    {
    }

    public class OnlineMatchMenu : DerbyMenu
    {
    }

    public class OptionsMenu : DerbyMenu
    {
    }

    public class PauseMenu : DerbyMenu
    {
    }
}

namespace DerbyBase.UI.Menus.Multiplayer
{
    /// <summary>
    /// Chooses the level and starts a local host with its lobby.
    /// </summary>
    public class HostMenu : DerbyBase.UI.Menus.DerbyMenu
    {
        public enum HostMode
        {
            Singleplayer,
            Private,
            Practice,
        }

        public NpButton StartButton;
        public Button NextLevelButton;
        public Text ModeText;
        public Text LevelText;

        /// <summary>
        /// Both start at their defaults, so a new menu is in Singleplayer mode on the first level.
        /// </summary>
        private HostMode mode;
        private int levelIndex;

        public HostMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                ModeText.text = value.ToString();
            }
        }

        /// <summary>
        /// levelIndex indexes the level list directly, so an empty list makes this throw.
        /// </summary>
        public LevelInfo SelectedLevel => GameTypeManager.Instance.Levels[levelIndex];

        protected override void Awake()
        {
            base.Awake();
            StartButton.onClick.AddListener(() => StartLobby(GameTypeManager.GetGameMode<DerbyGameMode>(), SelectedLevel));
            NextLevelButton.onClick.AddListener(OnNextLevelClicked);
            // Assigning the field back through the property fills ModeText, which the field's
            // default alone would not.
            Mode = mode;
            LevelText.text = SelectedLevel.name;
        }

        private void OnNextLevelClicked()
        {
            // Wraps around: with 3 levels, index 2 goes back to 0.
            levelIndex = (levelIndex + 1) % GameTypeManager.Instance.Levels.Count;
            LevelText.text = SelectedLevel.name;
        }

        /// <summary>
        /// Starts the host on the mode and level, private with a lobby ID in Private mode, and opens
        /// the lobby.
        /// </summary>
        public void StartLobby(GameMode gameMode, LevelInfo level)
        {
            // Only Private mode makes a private server. Singleplayer and Practice host LAN games
            // named after the player.
            bool isPrivate = Mode == HostMode.Private;
            // In Private mode the name is a random number from 100000 to 999999, because the int
            // Range excludes its upper bound. The lobby shows this name as the lobby ID.
            var serverInfo = new ServerInfo
            {
                Name = isPrivate ? Random.Range(100000, 1000000).ToString() : PlayerProfile.Main.PlayerName,
                IsPrivate = isPrivate,
            };
            var settings = new ServerSettings { GameMode = gameMode, Scene = level.FileName, GameRules = gameMode.DefaultRules.Clone() };
            // isLanGame is true for every mode but Private.
            NetplayManager.StartHost(settings, serverInfo, isLanGame: !isPrivate);
            MenuManager.ActivateMenu<DerbyLobbyMenu>();
        }
    }

    /// <summary>
    /// Takes a friend's lobby ID. It opens over the main menu, where Escape quits, so it has a
    /// close button.
    /// </summary>
    public abstract class JoinFriendMatchMenu : DerbyBase.UI.Menus.DerbyMenu
    {
        public InputField NetworkIdInputField;
        public Button PasteLobbyIdButton;
        public Button CloseButton;

        protected override void Awake()
        {
            base.Awake();
            PasteLobbyIdButton.onClick.AddListener(OnPasteLobbyIdClicked);
            CloseButton.onClick.AddListener(Close);
        }

        /// <summary>
        /// The base class only wires this to the paste button; subclasses supply the body.
        /// </summary>
        protected abstract void OnPasteLobbyIdClicked();
    }
}

namespace DerbyBase.UI.Menus.Multiplayer.Lobby
{
    /// <summary>
    /// The lobby: the lobby ID of a private match, and the host's start button.
    /// </summary>
    public class DerbyLobbyMenu : DerbyBase.UI.Menus.DerbyMenu
    {
        public Text LobbyIdText;
        public Button CopyLobbyIdButton;
        public NpButton StartButton;

        protected override void Awake()
        {
            base.Awake();
            // Read once in Awake, so the texts below do not follow later changes to the server
            // info.
            var serverInfo = Client.Instance.ServerInfo;
            LobbyIdText.text = serverInfo.Name;
            // The ID and its copy button show only for a private server, whose name is the number
            // set in HostMenu.StartLobby.
            LobbyIdText.gameObject.SetActive(serverInfo.IsPrivate);
            CopyLobbyIdButton.gameObject.SetActive(serverInfo.IsPrivate);
            CopyLobbyIdButton.onClick.AddListener(OnCopyLobbyIdClicked);
            // NetworkServer.active is true on the host, so only the host sees the start button.
            StartButton.gameObject.SetActive(NetworkServer.active);
            StartButton.onClick.AddListener(OnStartClicked);
        }

        protected virtual void OnCopyLobbyIdClicked()
        {
            MenuManager.ActivateMessageBox(string.Empty, "Lobby ID copied to clipboard!", MessageBox.MessageBoxOptions.OkButton);
        }

        private void OnStartClicked()
        {
            // Hiding the button first keeps a second click from starting the countdown again.
            StartButton.gameObject.SetActive(false);
            LobbyGameState.Instance.StartMatchCountdown();
        }

        /// <summary>
        /// Leaving the lobby leaves the match.
        /// </summary>
        public override void OnUnstacked()
        {
            base.OnUnstacked();
            NetplayManager.Disconnect();
        }
    }
}

namespace DerbyBase.UI.Menus.RoundEnd
{
    /// <summary>
    /// Opens when a round ends and plays a short sequence with the player's place.
    /// </summary>
    public class RoundEndMenu : DerbyBase.UI.Menus.DerbyMenu
    {
        public Text WaitingForServerText;
        public Text PositionText;
        public float SequenceTime = 3f;

        private bool isDone;

        protected override void Awake()
        {
            base.Awake();
            // Set in Awake so Escape, handled in Menu.Update, cannot close the menu during its
            // sequence.
            DisableBackButton = true;
            WaitingForServerText.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            // EndRound stops the round before it opens this menu, so the scores read here are
            // final.
            StartCoroutine(PlaySequence());
        }

        private IEnumerator PlaySequence()
        {
            var gameState = GameState.Instance;
            // The place counts the players with more points. With scores 30, 20, 20 and 10, both
            // 20s are #2 and the 10 is #4.
            PositionText.text = $"You finished #{gameState.GetRankingPosition(gameState.LocalPlayerState)}";
            yield return new WaitForSeconds(SequenceTime);
            ForceDone();
        }

        /// <summary>
        /// Ends the sequence at once.
        /// </summary>
        public void ForceDone()
        {
            // Guards against a second run, for example ForceDone called by hand and then again at
            // the end of the coroutine.
            if (isDone)
            {
                return;
            }

            isDone = true;
            // Stops every coroutine of this menu, including PlaySequence when ForceDone is called
            // early.
            StopAllCoroutines();
            OnDone();
        }

        /// <summary>
        /// Empty hook for subclasses; it runs once per menu instance.
        /// </summary>
        protected virtual void OnDone()
        {
        }
    }

    /// <summary>
    /// The score board: the ranking of the round.
    /// </summary>
    public class ScoreMenu : DerbyBase.UI.Menus.DerbyMenu
    {
        public RoundEndMenu RoundEndMenu;
        public Text RankingText;

        /// <summary>
        /// Built in OnEnable, so each time the board is shown it lists the current scores.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            var gameState = GameState.Instance;
            // Sorted highest first, and ties keep list order because OrderByDescending is stable.
            // Ann 30, Bot 1 20 and Bot 2 20 give "1. Ann 30", "2. Bot 1 20" and "2. Bot 2 20".
            RankingText.text = string.Join("\n", gameState.Players.OrderByDescending(p => p.Score)
                .Select(p => $"{gameState.GetRankingPosition(p)}. {p.Name} {p.Score}"));
        }
    }
}

namespace DerbyBase.UI.Components.ExpandableMenu
{
    /// <summary>
    /// Shows or hides its children.
    /// </summary>
    public class ExpandableMenu : MonoBehaviour
    {
        public bool IsExpanded;

        protected virtual void Awake()
        {
            // Applied in Awake so the children match the IsExpanded value set in the inspector
            // from the start.
            Apply();
        }

        public void Toggle()
        {
            IsExpanded = !IsExpanded;
            Apply();
        }

        private void Apply()
        {
            // Only direct children change; deeper ones follow through activeInHierarchy.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(IsExpanded);
            }
        }
    }
}
