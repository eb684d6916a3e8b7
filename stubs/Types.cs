// Stand-in for Unity's value types, math, camera, animation and audio components: plain data with
// Unity's names; nothing is rendered or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static int CeilToInt(float f) => (int)System.Math.Ceiling(f);

        public static int Max(int a, int b) => System.Math.Max(a, b);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
    }

    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        /// <summary>
        /// The upper bound is exclusive, as in Unity's int overload.
        /// </summary>
        public static int Range(int min, int max) => Generator.Next(min, max);
    }

    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    /// <summary>
    /// Camera.main below ignores tags, unlike Unity's, which returns the first enabled camera
    /// tagged MainCamera.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// The first enabled camera of an active object.
        /// </summary>
        public static Camera main => System.Linq.Enumerable.FirstOrDefault(FindObjectsOfType<Camera>(), c => c.enabled);
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public float speed = 1f;
        public float time;

        public float normalizedTime => time / clip.length;
    }

    /// <summary>
    /// Plays one clip at a time, once; the state's time advances with each frame.
    /// </summary>
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        private AnimationState current;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// An unknown name throws KeyNotFoundException here, where Unity's indexer returns null.
        /// </summary>
        public AnimationState this[string name] => states[name];

        public void AddClip(AnimationClip clip, string newName) => states[newName] = new AnimationState { clip = clip };

        public bool Play(string name)
        {
            current = states[name];
            current.time = 0f;
            isPlaying = true;
            return true;
        }

        /// <summary>
        /// No blending happens: the clip jumps straight to time zero, as Play does.
        /// </summary>
        public void CrossFade(string name, float fadeLength) => Play(name);

        public void Stop() => isPlaying = false;

        private void Update()
        {
            if (isPlaying && (current.time += Time.deltaTime * current.speed) >= current.clip.length)
            {
                isPlaying = false;
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// Nothing ever sets isPlaying back to false, whereas Unity clears it when a non-looping
        /// clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
