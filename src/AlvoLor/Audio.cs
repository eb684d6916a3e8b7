using UnityEngine;

namespace AlvoLor.Audio
{
    public enum AudioCategory
    {
        Effects,
        Music,
    }

    /// <summary>
    /// Tags an audio source with the category whose volume applies to it.
    /// </summary>
    public class AudioCategorizer : MonoBehaviour
    {
        public AudioCategory Category;
    }

    public static class AudioManager
    {
        /// <summary>
        /// Plays the clip on a new source of its own, without position.
        /// </summary>
        public static AudioSource PlayClip2D(AudioClip clip, bool loop)
        {
            var source = new GameObject("Audio " + clip.name).AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            source.Play();
            return source;
        }
    }
}
