/*
 * Screens of a menu stack. The base class closes itself through MenuManager when Escape is
 * released while it is the top menu, and gives subclasses empty lifecycle and stacking hooks to
 * override. The message box wires its three buttons in Awake so that each one first closes the box
 * and then raises its own event; No raises none. SetOptions picks which buttons show. The name
 * menu fills its field from the main profile in Awake; on OK it saves the trimmed name and closes,
 * and it ignores a blank one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoLor.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI.Menus
{
    /// <summary>
    /// A screen of the menu window. Escape closes the top menu unless DisableBackButton is set.
    /// </summary>
    public class Menu : MonoBehaviour
    {
        /// <summary>
        /// Read by Update every frame. When true, Escape leaves the menu open, as RoundEndMenu sets
        /// in its Awake.
        /// </summary>
        public bool DisableBackButton;

        /// <summary>
        /// Subscribers hear of a close only through RaiseClosed; Close itself does not raise it.
        /// </summary>
        public event Action OnClosed;

        /// <summary>
        /// The cast throws InvalidCastException if this object's transform is not a RectTransform.
        /// </summary>
        public RectTransform RectTransform => (RectTransform)transform;

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            // GetKeyUp is true only in the frame the key comes up, so one press closes at most one
            // menu. The TopMenu check keeps menus lower in the stack from closing in the same
            // frame.
            if (Input.GetKeyUp(KeyCode.Escape) && !DisableBackButton && MenuManager.TopMenu == this)
            {
                Close();
            }
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public void Close()
        {
            // The manager, not the menu, changes the stack; the back button in Update ends up here
            // too.
            MenuManager.Close(this);
        }

        internal void RaiseClosed()
        {
            // With no subscriber the null-conditional call does nothing.
            OnClosed?.Invoke();
        }

        public virtual void OnGainedFocus()
        {
        }

        public virtual void OnLostFocus()
        {
        }

        /// <summary>
        /// Empty by default; DerbyLobbyMenu overrides OnUnstacked to disconnect.
        /// </summary>
        public virtual void OnStacked()
        {
        }

        public virtual void OnUnstacked()
        {
        }
    }

    /// <summary>
    /// A box over the menus with a title, a message and the buttons of its options. A button closes
    /// the box, then raises its event.
    /// </summary>
    public class MessageBox : Menu
    {
        public enum MessageBoxOptions
        {
            /// <summary>
            /// SetOptions with None hides all three buttons, so the box can only be left through
            /// Escape or code.
            /// </summary>
            None,
            OkButton,
            YesNo,
        }

        public Text TitleText;
        public Text MessageText;
        public RectTransform ContentRoot;
        public Button OkButton;
        public Button YesButton;
        public Button NoButton;
        public Vector2 MaxSize;

        public event Action OnOkClicked;
        public event Action OnYesClicked;

        /// <summary>
        /// The buttons shown, Yes first.
        /// </summary>
        public List<Button> Buttons => new[] { YesButton, NoButton, OkButton }.Where(b => b.gameObject.activeSelf).ToList();

        protected override void Awake()
        {
            base.Awake();
            // The lambdas read the event fields at click time, so handlers added after Awake, such
            // as TutorialStep's GoToNextStep, are still called.
            OkButton.onClick.AddListener(() => CloseThen(OnOkClicked));
            YesButton.onClick.AddListener(() => CloseThen(OnYesClicked));
            // No passes null, so it only closes the box.
            NoButton.onClick.AddListener(() => CloseThen(null));
        }

        public void SetOptions(MessageBoxOptions options)
        {
            // Each button is active only for its option: YesNo shows Yes and No and hides OK, and
            // OkButton shows only OK.
            OkButton.gameObject.SetActive(options == MessageBoxOptions.OkButton);
            YesButton.gameObject.SetActive(options == MessageBoxOptions.YesNo);
            NoButton.gameObject.SetActive(options == MessageBoxOptions.YesNo);
        }

        private void CloseThen(Action clicked)
        {
            // Closing before invoking means a handler that opens another menu does so after this
            // box is gone from the stack.
            Close();
            clicked?.Invoke();
        }
    }

    /// <summary>
    /// Asks for the player's name; OK saves a non-empty name and closes.
    /// </summary>
    public class ChangeNameMenu : Menu
    {
        public InputField NameInputField;
        public Button OkButton;

        protected override void Awake()
        {
            base.Awake();
            // Awake runs once per instance, so the field shows the name as it was when the menu
            // was first created.
            NameInputField.text = PlayerProfile.Main.PlayerName;
            OkButton.onClick.AddListener(OnOkClicked);
        }

        private void OnOkClicked()
        {
            // Trimming saves " Ann " as "Ann". An all-space entry becomes empty and is rejected,
            // and the menu stays open.
            var playerName = NameInputField.text.Trim();
            if (playerName.Length == 0)
            {
                return;
            }

            PlayerProfile.Main.PlayerName = playerName;
            // Save persists the profile, so the new name outlasts the session.
            PlayerProfile.Main.Save();
            Close();
        }
    }
}
