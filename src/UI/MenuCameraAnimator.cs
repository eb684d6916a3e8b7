/*
 * Keeps the main camera playing randomly chosen animation clips one after another. Awake puts an
 * Animation component on Camera.main, enabling restarts it with a random clip, and Update starts
 * the next clip once the current one reaches 95% of its normalized time. When there are two or
 * more clips, a newly chosen clip always differs from the one just played. animationState caches
 * the current clip's state for Update's check.
 */
namespace Derby.UI
{
    using System.Collections.Generic;
    using UnityEngine;

    public class MenuCameraAnimator : MonoBehaviour
    {
        #region Inspector

        public List<AnimationClip> AnimationClips;

        public Animation Animation { get; private set; }
        private AnimationState animationState;

        public float AnimationSpeed = 1;

        public AnimationClip CurrentAnimationClip { get { return AnimationClips[currentClipIndex]; }}

        private int currentClipIndex = -1;

        #endregion

        protected virtual void Awake()
        {
            // The Animation component lives on the main camera, not on this object.
            Animation = Camera.main.TryAddComponent<Animation>();
        }

        protected virtual void OnEnable()
        {
            Animation.Stop();
            PlayRandomClip(false);
        }

        protected virtual void Update()
        {
            if (!Animation.isPlaying)
            {
                return;
            }

            var normalizedTime = animationState.normalizedTime;
            // Switching at 0.95 starts the next clip shortly before the current one ends; on a 10
            // second clip at speed 1 that is at 9.5 seconds.
            if (normalizedTime >= 0.95f)
            {
                PlayRandomClip(false);
            }
        }

        private void PlayClip(int index, bool crossFade, float crossFadeTime = 0.3f)
        {
            // An out-of-range index is ignored and leaves currentClipIndex unchanged.
            if (index < 0 || index > AnimationClips.Count - 1)
            {
                return;
            }

            currentClipIndex = index;

            if (crossFade)
            {
                Animation.CrossFade(CurrentAnimationClip.name, crossFadeTime);
            }
            else
            {
                Animation.Play(CurrentAnimationClip.name);
            }

            var animationState = Animation[CurrentAnimationClip.name];
            // Applies AnimationSpeed to every clip as it starts; the local shadows the cached
            // field, which PlayRandomClip sets afterwards.
            animationState.speed = AnimationSpeed;
        }

        public void PlayRandomClip(bool crossFade, float crossFadeTime = 0.3f)
        {
            // With 3 clips and current index 1 the candidates are 0 and 2; with a single clip it
            // is allowed to replay itself.
            var canPlayAnotherClip = AnimationClips.Count > 1;

            var availableIndexes = new List<int>();
            for (var i = 0; i < AnimationClips.Count; i++)
            {
                if (i == currentClipIndex && canPlayAnotherClip)
                {
                    continue;
                }

                availableIndexes.Add(i);
            }

            var newClipIndex = availableIndexes[Random.Range(0, availableIndexes.Count)];
            PlayClip(newClipIndex, crossFade, crossFadeTime);

            // Refreshes the cached state so Update tracks the clip just started.
            animationState = Animation[CurrentAnimationClip.name];
        }

    }
}
