/*
 * Runs the game headless as a text driver: Main reads one command per line from standard input,
 * Game.Run acts on it and runs simulated frames, and Screen prints the visible UI afterwards.
 * Game's constructor has to finish first, since it resets the engine, builds the scenes and loads
 * the main menu. Every command ends with a dump of the shown objects, followed by a "--" line.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AlvoLor.Networking;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Derby.Host
{
    /// <summary>
    /// Plays Unity's part: loads the main menu scene, runs frames and takes commands from standard
    /// input, one a line: click NAME, type NAME TEXT, key NAME, wait SECONDS. After each command it
    /// prints the screen as text.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument, the save data goes to a folder named "save".
            var game = new Game(args.Length > 0 ? args[0] : "save");
            string line;
            // The quit check only runs between commands, so a command that makes the game quit
            // still gets its screen printed before the loop ends.
            while (!Application.HasQuit && (line = Console.ReadLine()) != null)
            {
                // Any failure, such as a missing name (parts[1] out of range) or an unknown key,
                // is printed, and the loop carries on with the next line.
                try
                {
                    game.Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Error: {e.Message}");
                }

                Console.Write(game.Screen());
            }
        }
    }

    public class Game
    {
        /// <summary>
        /// Each simulated frame advances 0.05 seconds, so one second of waiting takes 20 frames.
        /// </summary>
        public const float FrameTime = 0.05f;

        public Game(string saveFolder)
        {
            Engine.Reset();
            Application.persistentDataPath = saveFolder;
            Scenes.Register();
            SceneManager.LoadScene(NetplayManager.MainMenuScene);
            Engine.RunFrame(0f);
            // Two frames of 0.05 give the newly loaded menu 0.1 seconds to settle before the first
            // screen is printed.
            Wait(FrameTime * 2);
        }

        public void Run(string command)
        {
            // Splitting into at most three parts keeps the spaces in typed text: "type Name Big
            // Bob" gives ["type", "Name", "Big Bob"]. A blank line gives "", which reaches the
            // default case.
            var parts = command.Trim().Split(' ', 3);
            switch (parts[0])
            {
                case "click":
                    // Unity's GetComponentsInChildren skips inactive objects by default. When
                    // several buttons share a name, the last one found in root order is used.
                    var button = Engine.RootObjects.SelectMany(r => r.transform.GetComponentsInChildren<Button>()).LastOrDefault(b => b.name == parts[1]);
                    if (button == null)
                    {
                        throw new ArgumentException($"no button {parts[1]} is shown");
                    }

                    // As in Unity's Button, a submit on a non-interactable (faded) button does
                    // nothing, so clicking one only advances a frame.
                    button.OnSubmit(null);
                    Wait(FrameTime);
                    break;
                case "type":
                    // Last throws when no shown field has that name. Typing sets the text directly
                    // and runs no frame.
                    Engine.RootObjects.SelectMany(r => r.transform.GetComponentsInChildren<InputField>()).Last(f => f.name == parts[1]).text =
                        parts.Length > 2 ? parts[2] : string.Empty;
                    break;
                case "key":
                    // Enum.Parse is case-sensitive, so the key must be spelled exactly like a
                    // KeyCode member.
                    Engine.ReleaseKey(Enum.Parse<KeyCode>(parts[1]));
                    Wait(FrameTime);
                    break;
                case "wait":
                    // The invariant culture makes "0.5" parse the same on any machine locale.
                    Wait(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                default:
                    throw new ArgumentException($"unknown command {parts[0]}");
            }
        }

        public void Wait(float seconds)
        {
            // The 0.001 tolerance absorbs float drift: wait 0.1 runs frames at t=0 and t=0.05 and
            // then stops. Other amounts round up: 0.12 runs three frames (0.15 s), and zero or a
            // negative value runs none.
            for (float t = 0f; t < seconds - 0.001f && !Application.HasQuit; t += FrameTime)
            {
                Engine.RunFrame(FrameTime);
            }
        }

        /// <summary>
        /// Each shown menu and message box with its texts and buttons.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            foreach (var root in Engine.RootObjects)
            {
                Describe(root.transform, screen);
            }

            return screen.Append("--\n").ToString();
        }

        private static void Describe(Transform transform, StringBuilder screen)
        {
            // An inactive object hides its whole subtree, including the prefab containers that
            // Scenes keeps inactive.
            if (!transform.gameObject.activeInHierarchy)
            {
                return;
            }

            if (transform.GetComponent<Menu>() is Menu menu)
            {
                screen.AppendLine($"== {menu.GetType().Name} ==");
            }

            if (transform.GetComponent<Button>() is Button button)
            {
                // The label joins the button's child texts with markup removed and empty ones
                // dropped. Returning early keeps those texts from being printed again as lines of
                // their own: "<b>Play</b>" on a faded button "Play" prints "[Play] Play (faded)".
                var label = string.Join(" ", button.GetComponentsInChildren<Text>().Select(t => Plain(t.text)).Where(t => t.Length > 0));
                screen.AppendLine($"  [{button.name}]{(label.Length > 0 ? " " + label : "")}{(button.interactable ? "" : " (faded)")}");
                return;
            }

            if (transform.GetComponent<InputField>() is InputField field)
            {
                screen.AppendLine($"  <{field.name}: {field.text}>");
            }

            // Texts with alpha at or below 0.01 count as hidden, such as ones faded out.
            // Continuation lines get the same indent.
            if (transform.GetComponent<Text>() is Text text && text.text.Length > 0 && text.color.a > 0.01f)
            {
                screen.AppendLine("  " + Plain(text.text).Replace("\n", "\n  "));
            }

            foreach (var child in transform)
            {
                Describe(child, screen);
            }
        }

        /// <summary>
        /// Removes everything from a "&lt;" to the next "&gt;", so rich-text tags vanish; a "&lt;"
        /// with no closing "&gt;" stays.
        /// </summary>
        private static string Plain(string richText) => Regex.Replace(richText, "<[^>]*>", string.Empty).Trim();
    }
}
