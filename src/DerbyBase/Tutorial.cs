using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoLor.Core;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using DerbyBase.Tutorial.Steps;
using UnityEngine;
using UnityEngine.UI;

namespace DerbyBase.Tutorial
{
    /// <summary>
    /// Runs the tutorial steps of StreamingAssets/tutorial.txt in order for a player who has not
    /// finished them. A step starts once the main window's active menu is of its context type.
    /// </summary>
    public class TutorialManager : Manager<TutorialManager>
    {
        private const string FinishedKey = "tutorial_finished";

        private readonly List<TutorialStep> steps = new List<TutorialStep>();
        private int stepIndex;
        private bool hasEnteredContext;

        public static bool IsTutorialInProgress => Instance != null && Instance.CurrentStep != null;

        private TutorialStep CurrentStep =>
            PlayerPrefs.GetInt(FinishedKey) == 1 || stepIndex >= steps.Count ? null : steps[stepIndex];

        /// <summary>
        /// Each line is id|title|message; the id names the step class.
        /// </summary>
        protected override void AwakeManager()
        {
            base.AwakeManager();
            var stepsById = typeof(TutorialStep).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(TutorialStep)) && !t.IsAbstract)
                .Select(t => (TutorialStep)Activator.CreateInstance(t)).ToDictionary(s => s.Id);
            foreach (var line in File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "tutorial.txt")))
            {
                var parts = line.Split('|');
                if (parts.Length == 3)
                {
                    var step = stepsById[parts[0]];
                    step.Title = parts[1];
                    step.Message = parts[2];
                    steps.Add(step);
                }
            }
        }

        protected virtual void Update()
        {
            var step = CurrentStep;
            var activeMenu = MenuManager.MainWindow?.ActiveMenu;
            if (step != null && !hasEnteredContext && step.ContextType.IsInstanceOfType(activeMenu))
            {
                hasEnteredContext = true;
                step.OnEnteredContext();
            }
        }

        /// <summary>
        /// The last step finished ends the tutorial for good.
        /// </summary>
        internal void GoToNextStep()
        {
            stepIndex++;
            hasEnteredContext = false;
            if (stepIndex >= steps.Count)
            {
                PlayerPrefs.SetInt(FinishedKey, 1);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Puts a highlight of the button in the box; the highlight takes the click.
        /// </summary>
        public static void PointToButton(Button button, RectTransform contentRoot, bool removeOnClick, Action onClick)
        {
            var highlight = new GameObject(button.name);
            highlight.transform.SetParent(contentRoot);
            highlight.AddComponent<Text>().text = "Press here";
            highlight.AddComponent<Button>().onClick.AddListener(() =>
            {
                if (removeOnClick)
                {
                    Destroy(highlight);
                }

                onClick();
            });
        }

        /// <summary>
        /// Puts an arrow at the target in the box.
        /// </summary>
        public static void PointToObject(RectTransform target, RectTransform contentRoot)
        {
            var arrow = new GameObject("Arrow");
            arrow.transform.SetParent(contentRoot);
            arrow.AddComponent<Text>().text = "--> " + target.name;
        }
    }
}

namespace DerbyBase.Tutorial.Steps
{
    public abstract class TutorialStep
    {
        public readonly string Id;
        public readonly Type ContextType;
        public string Title;
        public string Message;

        protected TutorialStep(string id, Type contextType)
        {
            Id = id;
            ContextType = contextType;
        }

        /// <summary>
        /// The box of the step's message, while it is open.
        /// </summary>
        public MessageBox MessageBox { get; private set; }

        public virtual void OnEnteredContext()
        {
            ShowMessage().OnOkClicked += GoToNextStep;
        }

        protected T GetMenu<T>() where T : Menu
        {
            return MenuManager.MainWindow.Menus.OfType<T>().Last();
        }

        protected MessageBox ShowMessage()
        {
            MessageBox = MenuManager.ActivateMessageBox(Title, Message, MessageBox.MessageBoxOptions.OkButton);
            return MessageBox;
        }

        protected void GoToNextStep()
        {
            TutorialManager.Instance.GoToNextStep();
        }
    }
}
