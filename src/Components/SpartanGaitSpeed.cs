/*
 * Damps the walk animation speed of Spartans at high move speed through the
 * BaseCharacterMain.UpdateAnimationParameters hook; started with the other hooks.
 */
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal static class SpartanGaitSpeed
    {
        // Dampen extreme Spartan move-speed values only in vanilla's physical
        // animation parameter. CharacterDirection.moveSpeed remains network-faithful.
        static bool initialized;

        /// <summary>
        /// The initialized flag keeps the hook from being attached twice; Shutdown detaches it only
        /// once.
        /// </summary>
        internal static void Initialize()
        {
            if (initialized)
                return;

            On.EntityStates.BaseCharacterMain.UpdateAnimationParameters += Adjust;
            initialized = true;
        }

        internal static void Shutdown()
        {
            if (!initialized)
                return;

            On.EntityStates.BaseCharacterMain.UpdateAnimationParameters -= Adjust;
            initialized = false;
        }

        /// <summary>
        /// Speeds at or below baseline, or any speed with a baseline of zero or less, pass through
        /// unchanged. For example, baseline 7 and speed 14 give ratio 2, so the result is 7 × 1.35
        /// = 9.45. The 1.65 cap is reached at a ratio of about 2.86.
        /// </summary>
        internal static float ScaledSpeed(float speed, float baseline)
        {
            if (baseline <= 0f || speed <= baseline) return speed;
            float ratio = speed / baseline;
            // Preserve early Spartan speed-ups, damp only the extreme tail.
            return baseline * Mathf.Min(1.65f, 1f + (ratio - 1f) * 0.35f);
        }

        static void Adjust(On.EntityStates.BaseCharacterMain.orig_UpdateAnimationParameters orig,
            EntityStates.BaseCharacterMain self)
        {
            // The original runs first, so this overwrites the walkSpeed it has just written.
            orig(self);
            var body = self.characterBody;
            if (!body || body.baseNameToken != "INSANITY_SPARTAN_NAME" ||
                !body.modelLocator || !body.modelLocator.modelTransform) return;
            var animator = body.modelLocator.modelTransform.GetComponent<Animator>();
            if (!animator) return;
            // The baseline uses base move speed, so any speed gained above it, times the sprint
            // multiplier while sprinting, counts toward the damped part.
            float baseline = body.baseMoveSpeed *
                (body.isSprinting ? body.sprintingSpeedMultiplier : 1f);
            float speed = animator.GetFloat(RoR2.AnimationParameters.walkSpeed);
            animator.SetFloat(RoR2.AnimationParameters.walkSpeed, ScaledSpeed(speed, baseline));
        }
    }
}
