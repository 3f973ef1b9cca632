/*
 * Holds an object in the last frame of poseClip by disabling its Animator and sampling the clip
 * every LateUpdate. On disable it re-enables the Animator, but only if it was enabled before.
 */
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal sealed class SpartanDisplayPose : MonoBehaviour
    {
        public AnimationClip poseClip;
        private Animator animator;
        /// <summary>
        /// Records the Animator's state at enable time, so OnDisable never turns on an Animator
        /// that was already off.
        /// </summary>
        private bool restoreAnimator;

        private void OnEnable()
        {
            animator = GetComponent<Animator>();
            restoreAnimator = animator && animator.enabled;
        }

        private void LateUpdate()
        {
            if (!poseClip)
            {
                return;
            }
            if (animator)
            {
                animator.enabled = false;
            }
            // Sampling 0.001 seconds before the end keeps the time inside the clip's range; the
            // result is clamped at 0 for empty clips.
            poseClip.SampleAnimation(gameObject, Mathf.Max(0f, poseClip.length - 0.001f));
        }

        private void OnDisable()
        {
            if (animator && restoreAnimator)
            {
                animator.enabled = true;
            }
        }
    }
}
