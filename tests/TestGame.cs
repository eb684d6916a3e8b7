/*
 * Gives each test a fresh run of the game. Start points the save at a new temporary folder, seeds
 * the name and tutorial flag, can swap in a settings folder, and then calls Restart. Restart
 * resets static flags by reflection, captures the console and builds a Game on that folder. Tests
 * share static state, so the assembly runs them one at a time.
 */
using System;
using System.IO;
using System.Reflection;
using AlvoLor.Core;
using AlvoLor.Gameplay;
using Derby.Host;
using Derby.UI;
using Derby.UI.Menus;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Derby.Tests
{
    /// <summary>
    /// Starts the host's game on a fresh save, as a new run of the application.
    /// </summary>
    public static class TestGame
    {
        /// <summary>
        /// The shipped streaming assets path is read once, so each Start can restore it after a
        /// test has redirected it.
        /// </summary>
        private static readonly string Assets = Application.streamingAssetsPath;

        /// <summary>
        /// What the game wrote to the console since the start.
        /// </summary>
        public static StringWriter Log { get; private set; }

        public static Game Start(bool firstVisit = false, bool tutorialDone = true, string playerName = "Ann", params string[] settings)
        {
            // A new GUID makes each folder unique, so no save carries over between tests.
            var folder = Path.Combine(Path.GetTempPath(), "derby-" + Guid.NewGuid());
            Application.persistentDataPath = folder;
            Application.streamingAssetsPath = Assets;
            // The tutorial file is copied beside the settings because this folder replaces the
            // streaming assets path for the run.
            if (settings.Length > 0)
            {
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(Assets, "tutorial.txt"), Path.Combine(folder, "tutorial.txt"));
                File.WriteAllLines(Path.Combine(folder, "settings.txt"), settings);
                Application.streamingAssetsPath = folder;
            }

            PlayerProfile.Main.PlayerName = playerName;
            PlayerPrefs.SetInt("tutorial_finished", tutorialDone ? 1 : 0);
            PlayerPrefs.Save();
            return Restart(firstVisit);
        }

        /// <summary>
        /// Starts the application again on the same save.
        /// </summary>
        public static Game Restart(bool firstVisit = true)
        {
            // A first visit clears the title-shown flag so the title appears again. The update
            // message and shutdown flags are reset because these statics outlive the previous
            // Game.
            typeof(MainMenuManager).GetField("hasTitleScreenBeenShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, !firstVisit);
            typeof(MainMenu).GetField("hasShownUpdateMessage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(AlvoLorCore).GetProperty("IsShuttingDown").SetValue(null, false);
            Log = new StringWriter();
            // Log is replaced here, so it only holds output since the latest Start or Restart.
            Console.SetOut(Log);
            return new Game(Application.persistentDataPath);
        }

        /// <summary>
        /// Runs the commands in order and returns the screen after the last one. With no commands
        /// it just returns the current screen.
        /// </summary>
        public static string Do(this Game game, params string[] commands)
        {
            foreach (var command in commands)
            {
                game.Run(command);
            }

            return game.Screen();
        }
    }
}
