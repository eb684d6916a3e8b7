/*
 * Stores the player's name in PlayerPrefs, and defines rules, game mode and level data.
 * GameTypeManager's static lookup finds a game mode prefab by its exact type on the current
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using AlvoLor.Core;
using UnityEngine;

namespace AlvoLor.Gameplay
{
    /// <summary>
    /// The player's profile, kept in PlayerPrefs.
    /// </summary>
    public class PlayerProfile
    {
        public const string DefaultPlayerName = "Player";

        private static PlayerProfile main;

        public static PlayerProfile Main
        {
            // Created on first read; the protected setter lets a subclass swap it.
            get { return main ?? (main = new PlayerProfile()); }
            protected set { main = value; }
        }

        public string PlayerName
        {
            // Every read goes to PlayerPrefs and falls back to "Player" when nothing is stored.
            get { return PlayerPrefs.GetString("player_name", DefaultPlayerName); }
            set { PlayerPrefs.SetString("player_name", value); }
        }

        public void Save()
        {
            PlayerPrefs.Save();
        }
    }

    public class GameRules
    {
        public GameRules Clone()
        {
            // A shallow copy that keeps the runtime subclass; reference fields stay shared with
            // the original.
            return (GameRules)MemberwiseClone();
        }
    }

    /// <summary>
    /// A game mode prefab: the server spawns it in the level. It holds the mode's default rules.
    /// </summary>
    public class GameMode : MonoBehaviour
    {
        public GameRules DefaultRules;
    }

    public class LevelInfo : ScriptableObject
    {
        public string FileName;
    }
}

namespace AlvoLor.Gameplay.GameType
{
    public class GameTypeManager : Manager<GameTypeManager>
    {
        public List<GameMode> GameModes = new List<GameMode>();
        public List<LevelInfo> Levels = new List<LevelInfo>();

        public static T GetGameMode<T>() where T : GameMode
        {
            // Only exact type matches count, so a subclass of T is not found. First throws when no
            // mode matches.
            return (T)Instance.GameModes.First(m => m.GetType() == typeof(T));
        }
    }
}
