/*
 * Throws one spear projectile through the base projectile state, using 3.5 times damage and the
 * primary damage type. Attack speed shortens the throw by only a fifth of its usual effect, with a
 * floor of 0.18 s. The release comes at 72% of the throw.
 */
using EntityStates;
using RoR2;
using SpartanMod.Survivors.Spartan;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    /// <summary>
    /// Spear throw: fire a single projectile forward, with a throw gesture
    /// animation scaled by attack speed.
    /// </summary>
    public class SpearThrow : GenericProjectileBaseState
    {
        public override void OnEnter()
        {
            // Configure GenericProjectileBaseState BEFORE base.OnEnter().
            projectilePrefab = SpartanAssets.spearProjectilePrefab;
            baseDuration = 0.30f;
            baseDelayBeforeFiringProjectile = 0.216f;
            damageCoefficient = 3.5f;
            force = 100f;
            recoilAmplitude = 0.1f;
            bloom = 0f;
            attackSoundString = "HenryBombThrow";

            // The base state reads the fields above while it sets up.
            base.OnEnter();
            base.characterBody.isSprinting = false;
            // The release delay is reset from the duration left after base.OnEnter, so it stays at
            // 72% of it.
            delayBeforeFiringProjectile = duration * 0.72f;
        }

        public override void ModifyProjectileInfo(ref RoR2.Projectile.FireProjectileInfo info)
        {
            base.ModifyProjectileInfo(ref info);
            // Route the hit through the primary damage type.
            info.damageTypeOverride = DamageTypeCombo.GenericPrimary;
        }

        public override void PlayAnimation(float animationDuration)
        {
            // Attack speed only partly shortens the throw, down to a floor.
            float attackSpeed = Mathf.Max(0.1f, 1f + (attackSpeedStat - 1f) * 0.2f);
            duration = Mathf.Max(0.18f, baseDuration / attackSpeed);
            delayBeforeFiringProjectile = duration * 0.72f;
            // Without an animator, the duration and delay are still updated and the animation is
            // skipped.
            if (!GetModelAnimator()) return;
            PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration, 0f);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Mid-wind-up cancelling would leak a half-cast — keep the throw protected.
            return InterruptPriority.PrioritySkill;
        }
    }
}
