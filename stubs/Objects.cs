// Stand-in for Unity's object model (UnityEngine.Object, GameObject, components, transforms): a
// plain hierarchy with Unity's names and semantics, so that the scripts run without the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool isDestroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>
        /// Unity's fake null: a destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate(original, null);
            var transform = clone is Component c ? c.transform : ((GameObject)(Object)clone).transform;
            transform.position = position;
            transform.rotation = rotation;
            return clone;
        }

        /// <summary>
        /// Clones the whole hierarchy and copies the serialized (public) fields, remapping references
        /// into the original's hierarchy to the clone; assets stay shared.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is ScriptableObject)
            {
                return (T)original.MemberwiseClone();
            }

            var source = original is Component component ? component.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            Engine.Suspended++;
            try
            {
                clone = CloneTree(source, parent, map);
                foreach (var pair in map.Where(p => p.Key is Component).ToList())
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            finally
            {
                Engine.Suspended--;
            }

            Engine.Refresh(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // Unity names a clone after its source plus "(Clone)", but this stub keeps the
            // source's name unchanged, so clones report the same name as the prefab.
            var clone = new GameObject(source.name);
            clone.isActive = source.isActive;
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.SetParent(parent);
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                map[component] = clone.AddComponent(component.GetType());
            }

            foreach (var child in source.transform.children)
            {
                CloneTree(child.gameObject, clone.transform, map);
            }

            return clone;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour)
            {
                ((Behaviour)to).isEnabled = behaviour.isEnabled;
            }

            // Only public instance fields are copied, and delegate and UnityEvent fields are
            // skipped, whereas Unity also copies [SerializeField] private fields and a
            // UnityEvent's persistent listeners.
            foreach (var field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) || typeof(Events.UnityEvent).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }

                field.SetValue(to, Remap(field.GetValue(from), map));
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }

            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }

                return copy;
            }

            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    copy.Add(Remap(item, map));
                }

                return copy;
            }

            return value;
        }

        /// <summary>
        /// Destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity's Destroy on a component removes only that component, but this stub queues the
            // component's whole GameObject for destruction.
            Engine.DestroyQueue.Add(obj is Component c ? c.gameObject : obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static void DontDestroyOnLoad(Object target)
        {
            var gameObject = target is Component c ? c.gameObject : (GameObject)target;
            gameObject.keepOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isActive = true;
        internal bool keepOnLoad;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every GameObject here gets a RectTransform, whereas Unity gives a new GameObject a
            // plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => isActive;

        public bool activeInHierarchy => isActive && !isDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (isActive == value)
            {
                return;
            }

            isActive = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Engine.Refresh(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(gameObject, includeInactive).ToArray();

        private static IEnumerable<T> Collect<T>(GameObject root, bool includeInactive) =>
            includeInactive || root.activeInHierarchy
                ? root.components.OfType<T>().Concat(root.transform.children.SelectMany(c => Collect<T>(c.gameObject, includeInactive)))
                : Enumerable.Empty<T>();
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                Engine.Refresh(gameObject);
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal int ResumeFrame;
        internal float ResumeTime;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Not started on an inactive object.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unity logs an error when a coroutine is started on an inactive object; this stub
            // returns null silently.
            if (!gameObject.activeInHierarchy)
            {
                return null;
            }

            var coroutine = new Coroutine { Owner = this, Routine = routine };
            Engine.Coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => Engine.Coroutines.Remove(coroutine);

        public void StopAllCoroutines() => Engine.Coroutines.RemoveAll(c => c.Owner == this);
    }

    public class Transform : Component, IEnumerable<Transform>
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            Engine.Refresh(gameObject);
        }

        public IEnumerator<Transform> GetEnumerator() => children.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }

    public class ScriptableObject : Object
    {
    }
}
