// Stand-in for Unity's player loop: lifecycle messages by reflection, coroutines, deferred
// destroys, scene loading through builders that the host registers, time and input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// What the host calls in place of the engine: runs frames, releases keys, registers scenes.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static int Suspended;
        internal static int FrameCount;
        internal static string PendingScene;
        private static readonly HashSet<KeyCode> PendingKeys = new HashSet<KeyCode>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        public static IEnumerable<GameObject> RootObjects => Objects.Where(o => o.transform.parent == null).ToList();

        public static string ActiveScene { get; private set; }

        public static void RegisterScene(string name, Action build) => Scenes[name] = build;

        /// <summary>
        /// Makes Input.GetKeyUp true for the key during the next frame.
        /// </summary>
        public static void ReleaseKey(KeyCode key) => PendingKeys.Add(key);

        /// <summary>
        /// Destroys every object and starts the clock again, as a fresh start of the player.
        /// </summary>
        public static void Reset()
        {
            foreach (var root in RootObjects)
            {
                DestroyNow(root);
            }

            DestroyQueue.Clear();
            Coroutines.Clear();
            PendingScene = null;
            Time.time = 0f;
            Application.HasQuit = false;
            PlayerPrefs.Reload();
            Networking.NetworkServer.Shutdown();
            Networking.NetworkClient.ShutdownAll();
        }

        public static void RunFrame(float deltaTime)
        {
            // What was destroyed or loaded between frames is done before this one.
            EndOfFrame();
            FrameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.Released.UnionWith(PendingKeys);
            PendingKeys.Clear();

            var behaviours = Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Behaviour>()).ToList();
            foreach (var behaviour in behaviours.Where(b => IsLive(b) && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            foreach (var behaviour in behaviours.Where(b => IsLive(b) && b.started))
            {
                Send(behaviour, "Update");
            }

            foreach (var coroutine in Coroutines.ToList())
            {
                if (Coroutines.Contains(coroutine) && FrameCount >= coroutine.ResumeFrame && Time.time >= coroutine.ResumeTime)
                {
                    Step(coroutine);
                }
            }

            Input.Released.Clear();
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            foreach (var obj in DestroyQueue.ToList())
            {
                DestroyNow(obj);
            }

            DestroyQueue.Clear();
            if (PendingScene != null)
            {
                LoadNow();
            }
        }

        private static bool IsLive(Behaviour b) => !b.isDestroyed && b.isEnabled && b.gameObject.activeInHierarchy;

        internal static void Step(Coroutine coroutine)
        {
            if (!coroutine.Routine.MoveNext())
            {
                Coroutines.Remove(coroutine);
                return;
            }

            coroutine.ResumeFrame = FrameCount + 1;
            // In this stub only WaitForSeconds delays a coroutine. Any other yielded value, such
            // as a nested routine or WaitForEndOfFrame, just resumes next frame, whereas Unity
            // waits for it.
            coroutine.ResumeTime = coroutine.Routine.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0f;
        }

        /// <summary>
        /// Brings the behaviours of the object and its children in line with their active state:
        /// Awake once, OnEnable and OnDisable on each change, coroutines stopped on deactivation.
        /// </summary>
        internal static void Refresh(GameObject gameObject)
        {
            if (Suspended > 0 || gameObject.isDestroyed)
            {
                return;
            }

            foreach (var behaviour in gameObject.components.OfType<Behaviour>().ToList())
            {
                if (gameObject.activeInHierarchy && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }

                bool live = IsLive(behaviour);
                if (live && !behaviour.enableCalled)
                {
                    behaviour.enableCalled = true;
                    Send(behaviour, "OnEnable");
                }
                else if (!live && behaviour.enableCalled)
                {
                    behaviour.enableCalled = false;
                    Send(behaviour, "OnDisable");
                }

                if (!gameObject.activeInHierarchy)
                {
                    Coroutines.RemoveAll(c => c.Owner == behaviour);
                }
            }

            foreach (var child in gameObject.transform)
            {
                Refresh(child.gameObject);
            }
        }

        internal static void Send(Behaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!Methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                Methods[(type, message)] = method;
            }

            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                // This stub rethrows a behaviour's exception to the host and ends the frame; Unity
                // logs the exception and goes on with the other behaviours.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void DestroyNow(Object obj)
        {
            // In this stub, destroying a component does nothing because only GameObjects are
            // handled; Unity removes the component.
            if (!(obj is GameObject gameObject) || gameObject.isDestroyed)
            {
                return;
            }

            gameObject.isActive = false;
            Refresh(gameObject);
            MarkDestroyed(gameObject);
            gameObject.transform.parent?.children.Remove(gameObject.transform);
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.components.OfType<Behaviour>().Where(b => b.awoken))
            {
                Send(behaviour, "OnDestroy");
            }

            foreach (var component in gameObject.components)
            {
                component.isDestroyed = true;
            }

            gameObject.isDestroyed = true;
            Objects.Remove(gameObject);
            foreach (var child in gameObject.transform)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        private static void LoadNow()
        {
            var scene = PendingScene;
            PendingScene = null;
            foreach (var root in RootObjects.Where(o => !o.keepOnLoad))
            {
                DestroyNow(root);
            }

            ActiveScene = scene;
            Suspended++;
            try
            {
                Scenes[scene]();
            }
            finally
            {
                Suspended--;
            }

            foreach (var root in RootObjects)
            {
                Refresh(root);
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only Escape exists here; Unity's KeyCode has a member for every key.
        /// </summary>
        None,
        Escape,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Released = new HashSet<KeyCode>();

        /// <summary>
        /// True only for keys the host passed to Engine.ReleaseKey for this frame; unlike Unity, no
        /// device input is read.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => Released.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    public static class Application
    {
        /// <summary>
        /// Always "1.0.0" in this stub; Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0.0";

        public static string streamingAssetsPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// A settable relative path here; in Unity it is read-only and points to a per-platform
        /// folder.
        /// </summary>
        public static string persistentDataPath { get; set; } = "save";

        public static bool HasQuit { get; internal set; }

        public static event Action quitting;

        public static void Quit()
        {
            HasQuit = true;
            quitting?.Invoke();
        }

        /// <summary>
        /// Only prints the URL here; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Opening " + url);
    }

    /// <summary>
    /// Kept in a file under persistentDataPath, one key and value a line.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedPath;

        private static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "prefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (loadedPath != FilePath)
                {
                    loadedPath = FilePath;
                    values = !System.IO.File.Exists(FilePath) ? new Dictionary<string, string>() :
                        System.IO.File.ReadAllLines(FilePath).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]);
                }

                return values;
            }
        }

        internal static void Reload() => loadedPath = null;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value.ToString();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save()
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    namespace SceneManagement
    {
        public static class SceneManager
        {
            /// <summary>
            /// Loads at the end of the frame: every root object not kept by DontDestroyOnLoad is
            /// destroyed, then the scene's builder runs.
            /// </summary>
            public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
        }
    }
}
