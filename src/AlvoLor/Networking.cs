using System;
using System.Collections;
using AlvoLor.Gameplay;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace AlvoLor.Networking
{
    public enum DisconnectReason
    {
        None,
        QuitApplication,
        HostLostConnection,
        StateDivergenceKick,
        ManualDisconnect,
    }

    /// <summary>
    /// What a client knows of the server; a private server's name is its lobby ID.
    /// </summary>
    public class ServerInfo
    {
        public string Name;
        public bool IsPrivate;
    }

    public class ServerSettings
    {
        public GameMode GameMode;
        public string Scene;
        public GameRules GameRules;
    }

    /// <summary>
    /// The hosting side of a match: loads the level of its settings and spawns the game mode there.
    /// </summary>
    public class Server : MonoBehaviour
    {
        public static Server Instance { get; private set; }

        public ServerSettings Settings;

        protected virtual void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Reloads the match on the new settings.
        /// </summary>
        public void ChangeSettings(ServerSettings settings)
        {
            Settings = settings;
            LoadMatch();
        }

        public void LoadMatch()
        {
            ChangeScene(Settings.Scene, () => Instantiate(Settings.GameMode));
        }

        /// <summary>
        /// Loads the scene for everyone, then calls onLoaded in the new scene.
        /// </summary>
        public void ChangeScene(string scene, Action onLoaded)
        {
            StartCoroutine(ChangeSceneRoutine(scene, onLoaded));
        }

        private IEnumerator ChangeSceneRoutine(string scene, Action onLoaded)
        {
            SceneManager.LoadScene(scene);
            yield return null;
            onLoaded();
        }
    }

    public class Client : MonoBehaviour
    {
        public static Client Instance { get; private set; }

        /// <summary>
        /// Why the last connection ended; the main menu tells the player.
        /// </summary>
        public static DisconnectReason DisconnectReason;

        public ServerInfo ServerInfo;
        public bool IsLanGame;

        protected virtual void Awake()
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Starts and ends the network session. Hosting is local: the host is its own client.
    /// </summary>
    public static class NetplayManager
    {
        public const string MainMenuScene = "MainMenu";
        private const int Port = 7777;

        public static float Time => UnityEngine.Time.time;

        public static void StartHost(ServerSettings settings, ServerInfo serverInfo, bool isLanGame)
        {
            var network = new GameObject("Network");
            UnityEngine.Object.DontDestroyOnLoad(network);
            network.AddComponent<Server>().Settings = settings;
            var client = network.AddComponent<Client>();
            client.ServerInfo = serverInfo;
            client.IsLanGame = isLanGame;
            network.AddComponent<Lobby.LobbyGameState>();
            NetworkServer.Listen(Port);
            ClientScene.ConnectLocalServer();
        }

        /// <summary>
        /// Shuts the server and client down and goes back to the main menu.
        /// </summary>
        public static void Disconnect()
        {
            NetworkServer.Shutdown();
            NetworkClient.ShutdownAll();
            if (Client.Instance != null)
            {
                UnityEngine.Object.Destroy(Client.Instance.gameObject);
            }

            SceneManager.LoadScene(MainMenuScene);
        }
    }
}

namespace AlvoLor.Networking.Lobby
{
    /// <summary>
    /// The lobby's countdown; at its end the server loads the level.
    /// </summary>
    public class LobbyGameState : MonoBehaviour
    {
        public static LobbyGameState Instance { get; private set; }

        public float CountdownTime = 5f;

        public bool IsMatchStarting { get; private set; }

        public float MatchStartTime { get; private set; }

        protected virtual void Awake()
        {
            Instance = this;
        }

        public void StartMatchCountdown()
        {
            IsMatchStarting = true;
            MatchStartTime = NetplayManager.Time + CountdownTime;
        }

        protected virtual void Update()
        {
            if (IsMatchStarting && NetplayManager.Time >= MatchStartTime)
            {
                IsMatchStarting = false;
                Server.Instance.LoadMatch();
            }
        }
    }
}

namespace AlvoLor.Networking.StateSyncing
{
    /// <summary>
    /// Sends the object's state to the clients while enabled; a local host has none to send to.
    /// </summary>
    public class StateSynchronizer : MonoBehaviour
    {
    }
}
