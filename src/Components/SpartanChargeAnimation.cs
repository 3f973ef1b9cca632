/*
 * Puts a brace or dash clip into the animator's Roll slot through a fresh override controller,
 * then restores the original controller on Dispose. Begin copies any existing override pairs, so
 * the other overrides stay in force. SetDash switches the Roll pair between the two clips. Dispose
 * must run after use; it restores the controller and destroys the temporary one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Temporarily overrides the Roll clip with the charge brace or dash clip,
    /// then restores the previous controller exactly.
    /// </summary>
    internal sealed class SpartanChargeAnimation : System.IDisposable
    {
        private Animator animator;
        private RuntimeAnimatorController previous;
        private AnimatorOverrideController controller;
        /// <summary>
        /// The full override list, as pairs of original clip and replacement; only the Roll entry
        /// is ever rewritten.
        /// </summary>
        private readonly List<KeyValuePair<AnimationClip, AnimationClip>> pairs =
            new List<KeyValuePair<AnimationClip, AnimationClip>>();
        /// <summary>
        /// Index of the Roll entry in pairs; it stays -1 when there is none.
        /// </summary>
        private int rollIndex = -1;

        public static SpartanChargeAnimation Begin(Animator animator)
        {
            if (!animator || !SpartanVisualSetup.chargeBraceClip || !SpartanVisualSetup.chargeDashClip)
            {
                return null;
            }

            SpartanChargeAnimation result = new SpartanChargeAnimation();
            result.animator = animator;
            result.previous = animator.runtimeAnimatorController;
            // If the current controller is already an override, the new one wraps that override's
            // base and starts from its pairs instead of nesting one override inside another.
            AnimatorOverrideController nested = result.previous as AnimatorOverrideController;
            result.controller = new AnimatorOverrideController(
                nested ? nested.runtimeAnimatorController : result.previous);
            if (nested)
            {
                nested.GetOverrides(result.pairs);
            }
            else
            {
                result.controller.GetOverrides(result.pairs);
            }

            for (int i = 0; i < result.pairs.Count; i++)
            {
                // If several entries are named Roll, the last one wins.
                if (result.pairs[i].Key && result.pairs[i].Key.name == "Roll")
                {
                    result.rollIndex = i;
                }
            }
            if (result.rollIndex < 0)
            {
                // Without a Roll slot there is nothing to override, so the temporary controller is
                // discarded and the caller gets null.
                Object.Destroy(result.controller);
                return null;
            }

            // The brace clip goes in before the controller is assigned, so the first frame already
            // shows it.
            result.SetDash(false);
            animator.runtimeAnimatorController = result.controller;
            return result;
        }

        public void SetDash(bool dash)
        {
            AnimationClip original = pairs[rollIndex].Key;
            pairs[rollIndex] = new KeyValuePair<AnimationClip, AnimationClip>(original,
                dash ? SpartanVisualSetup.chargeDashClip : SpartanVisualSetup.chargeBraceClip);
            controller.ApplyOverrides(pairs);
        }

        public void Dispose()
        {
            // Restores only while this controller is still assigned, so a controller set by other
            // code in the meantime is left alone.
            if (animator && animator.runtimeAnimatorController == controller)
            {
                animator.runtimeAnimatorController = previous;
            }
            if (controller)
            {
                Object.Destroy(controller);
            }
        }
    }
}
