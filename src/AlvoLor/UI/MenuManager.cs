using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlvoLor.Core;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI
{
    /// <summary>
    /// Opens menus from the scene's prefab list into the main window.
    /// </summary>
    public class MenuManager : Manager<MenuManager>
    {
        public List<Menu> MenuPrefabs = new List<Menu>();

        private readonly MenuWindow window = new MenuWindow();
        private readonly List<Menu> openMenus = new List<Menu>();

        public static MenuWindow MainWindow => Instance != null ? Instance.window : null;

        /// <summary>
        /// Opens the first prefab that is a T.
        /// </summary>
        public static T ActivateMenu<T>(bool isInteractive = true, bool addToStack = true) where T : Menu
        {
            return ActivateMenuByPrefab(GetPrefab<T>(), isInteractive, addToStack);
        }

        /// <summary>
        /// The menu or message box opened last of those still shown.
        /// </summary>
        public static Menu TopMenu => Instance.GetComponentsInChildren<Menu>().LastOrDefault();

        public static T GetPrefab<T>() where T : Menu
        {
            return Instance.MenuPrefabs.OfType<T>().First();
        }

        /// <summary>
        /// Each menu gets a holder of its own under the manager, which goes with it when it closes.
        /// A menu added to the stack hides the one below; one that is not opens over the top.
        /// </summary>
        public static T ActivateMenuByPrefab<T>(T prefab, bool isInteractive = true, bool addToStack = true) where T : Menu
        {
            var holder = new GameObject(prefab.name);
            holder.transform.SetParent(Instance.transform);
            var below = addToStack ? MainWindow.ActiveMenu : null;
            if (below != null)
            {
                below.OnLostFocus();
                below.gameObject.SetActive(false);
            }

            var menu = Instantiate(prefab, holder.transform);
            menu.enabled = isInteractive;
            Instance.openMenus.Add(menu);
            if (addToStack)
            {
                MainWindow.Menus.Add(menu);
                menu.OnStacked();
                menu.OnGainedFocus();
            }

            return menu;
        }

        public static MessageBox ActivateMessageBox(string title, string text, MessageBox.MessageBoxOptions options)
        {
            var messageBox = ActivateMenu<MessageBox>(addToStack: false);
            messageBox.TitleText.text = title;
            messageBox.MessageText.text = text;
            messageBox.SetOptions(options);
            return messageBox;
        }

        /// <summary>
        /// Closes every open menu and message box, as for a new round.
        /// </summary>
        public static void CloseAllMenus()
        {
            MainWindow.Menus.Clear();
            foreach (var menu in Instance.openMenus.ToList())
            {
                menu.Close();
            }
        }

        internal static void Close(Menu menu)
        {
            bool wasActive = MainWindow.ActiveMenu == menu;
            MainWindow.Menus.Remove(menu);
            Instance.openMenus.Remove(menu);
            menu.gameObject.SetActive(false);
            Destroy(menu.transform.parent.gameObject);
            if (wasActive)
            {
                menu.OnUnstacked();
            }

            menu.RaiseClosed();
            var below = MainWindow.ActiveMenu;
            if (wasActive && below != null)
            {
                below.gameObject.SetActive(true);
                below.OnGainedFocus();
            }
        }

        public override bool IsPersistentManager()
        {
            return false;
        }
    }

    /// <summary>
    /// The stack of menus; the top one is active.
    /// </summary>
    public class MenuWindow
    {
        public readonly List<Menu> Menus = new List<Menu>();

        public Menu ActiveMenu => Menus.LastOrDefault();
    }

    /// <summary>
    /// Runs UI effects as coroutines on the object they animate, so they stop with it.
    /// </summary>
    public class UiManager : MonoBehaviour
    {
        public static Coroutine StartUiCoroutine(IEnumerator routine, GameObject target)
        {
            return target.transform.TryAddComponent<UiManager>().StartCoroutine(routine);
        }

        public static void StopUiCoroutines(GameObject target)
        {
            target.GetComponent<UiManager>()?.StopAllCoroutines();
        }
    }

    public static class GraphicExtensions
    {
        /// <summary>
        /// Scales the graphic up to scale and back once a period, for duration seconds.
        /// </summary>
        public static Coroutine Pulsate(this Graphic graphic, float period, float duration, Vector3 scale)
        {
            return UiManager.StartUiCoroutine(PulsateRoutine(graphic, period, duration, scale), graphic.gameObject);
        }

        private static IEnumerator PulsateRoutine(Graphic graphic, float period, float duration, Vector3 scale)
        {
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                float phase = t % period / period;
                graphic.rectTransform.localScale = Vector3.Lerp(Vector3.one, scale, phase < 0.5f ? phase * 2f : 2f - phase * 2f);
                yield return null;
            }

            graphic.rectTransform.localScale = Vector3.one;
        }
    }
}
