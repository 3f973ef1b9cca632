/*
 * Fires one handgun shot along the aim ray for 420% damage, a fifth of the way into the shot.
 * Attack speed shortens the shot.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class Shoot : BaseSkillState
    {
        /// <summary>
        /// Read from SpartanStaticValues once, when the class is first initialized; later changes
        /// there do not reach this field.
        /// </summary>
        public static float damageCoefficient = SpartanStaticValues.gunDamageCoefficient;
        public static float baseDuration = 0.6f;
        public static float fireFraction = 0.2f;
        public static float range = 256f;

        private float duration;
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: baseDuration 0.6 at attack speed 1.5 gives 0.4 s, so the shot fires at 0.08
            // s.
            duration = baseDuration / attackSpeedStat;
            StartAimMode(2f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // hasFired is set on every instance so the check passes only once, but only the
            // authority fires the bullet.
            if (!hasFired && fixedAge >= duration * fireFraction)
            {
                hasFired = true;
                if (isAuthority)
                {
                    Fire();
                }
            }
            // Only the authority ends the state; the end always follows the shot because
            // fireFraction is below 1.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            Ray aimRay = GetAimRay();
            new BulletAttack
            {
                // Damage scales with the body's damage stat, and RollCrit decides a crit for each
                // shot.
                owner = gameObject,
                weapon = gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                damage = damageCoefficient * damageStat,
                damageType = DamageTypeCombo.GenericSecondary,
                procCoefficient = 1f,
                maxDistance = range,
                isCrit = RollCrit()
            }.Fire();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
