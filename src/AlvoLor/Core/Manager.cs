using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.Core
{
    /// <summary>
    /// A single instance per type: a second copy destroys itself, and a persistent manager survives
    /// scene loads.
    /// </summary>
    public class Manager<T> : MonoBehaviour where T : Manager<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = (T)this;
            if (IsPersistentManager())
            {
                DontDestroyOnLoad(gameObject);
            }

            AwakeManager();
        }

        protected virtual void Start()
        {
            if (Instance == this)
            {
                StartManager();
            }
        }

        protected virtual void AwakeManager()
        {
        }

        protected virtual void StartManager()
        {
        }

        public virtual bool IsPersistentManager()
        {
            return true;
        }
    }

    public static class AlvoLorCore
    {
        /// <summary>
        /// True once the application quits.
        /// </summary>
        public static bool IsShuttingDown { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            Application.quitting += () => IsShuttingDown = true;
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Turns the one-line markup of the settings file into rich text: [tag] becomes &lt;tag&gt; and \n
        /// a line break.
        /// </summary>
        public static string ToRichText(this string text)
        {
            return text.Replace('[', '<').Replace(']', '>').Replace("\\n", "\n");
        }
    }

    public static class UiEffects
    {
        /// <summary>
        /// A faded button is half transparent and does not take clicks.
        /// </summary>
        public static void FadeButton(Button button, bool isVisible)
        {
            button.interactable = isVisible;
            var color = button.image.color;
            color.a = isVisible ? 1f : 0.5f;
            button.image.color = color;
        }

        public static void FadeInOut(Graphic graphic, float inDuration, float visibleDuration, float outDuration,
            Vector3 scaleFrom, Vector3 scaleTo)
        {
            var routine = FadeInOut(inDuration, visibleDuration, outDuration, scaleFrom, scaleTo, (alpha, scale) =>
            {
                var color = graphic.color;
                color.a = alpha;
                graphic.color = color;
                graphic.rectTransform.localScale = scale;
            });
            UiManager.StopUiCoroutines(graphic.gameObject);
            UiManager.StartUiCoroutine(routine, graphic.gameObject);
        }

        /// <summary>
        /// Fades in while scaling from scaleFrom to scaleTo, stays, then fades out.
        /// </summary>
        public static IEnumerator FadeInOut(float inDuration, float visibleDuration, float outDuration,
            Vector3 scaleFrom, Vector3 scaleTo, Action<float, Vector3> apply)
        {
            for (float t = 0f; t < inDuration; t += Time.deltaTime)
            {
                apply(t / inDuration, Vector3.Lerp(scaleFrom, scaleTo, t / inDuration));
                yield return null;
            }

            apply(1f, scaleTo);
            yield return new WaitForSeconds(visibleDuration);
            for (float t = 0f; t < outDuration; t += Time.deltaTime)
            {
                apply(1f - t / outDuration, scaleTo);
                yield return null;
            }

            apply(0f, scaleTo);
        }
    }
}

namespace AlvoLor.Core.Settings
{
    /// <summary>
    /// The settings of StreamingAssets/settings.txt, one key=value a line.
    /// </summary>
    public class SettingsManager
    {
        private readonly Dictionary<string, string> values;

        private SettingsManager(Dictionary<string, string> values)
        {
            this.values = values;
        }

        public static SettingsManager Settings
        {
            get
            {
                var path = Path.Combine(Application.streamingAssetsPath, "settings.txt");
                var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
                return new SettingsManager(lines.Where(l => l.Contains('=') && !l.StartsWith("#"))
                    .Select(l => l.Split('=', 2)).ToDictionary(p => p[0].Trim(), p => p[1].Trim()));
            }
        }

        public bool TryGetSetting(string key, out string value)
        {
            return values.TryGetValue(key, out value) && value.Length > 0;
        }
    }
}

namespace UnityEngine
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// Gets the component of the object, or adds one when it has none.
        /// </summary>
        public static T TryAddComponent<T>(this Component component) where T : Component
        {
            return component.GetComponent<T>() ?? component.gameObject.AddComponent<T>();
        }
    }
}
