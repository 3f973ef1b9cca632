/*
 * Throws a bomb at the point the aim ray meets the ground, where it blasts enemies in range for
 * 1600% damage, a third of the way into the throw. Attack speed shortens the throw.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ThrowBomb : BaseSkillState
    {
        public static float damageCoefficient = SpartanStaticValues.bombDamageCoefficient;
        public static float baseDuration = 0.65f;
        public static float throwFraction = 0.35f;
        public static float blastRadius = 8f;
        public static float range = 80f;

        private float duration;
        private bool hasThrown;

        public override void OnEnter()
        {
            base.OnEnter();
            // At 1.3 attack speed the throw lasts 0.5 s, and the bomb goes off at 0.175 s (0.35 of
            // it).
            duration = baseDuration / attackSpeedStat;
            PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // hasThrown is set before the authority check, so there is at most one blast per
            // state.
            if (!hasThrown && fixedAge >= duration * throwFraction)
            {
                hasThrown = true;
                if (isAuthority)
                {
                    Detonate();
                }
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Detonate()
        {
            Ray aimRay = GetAimRay();
            // Only world geometry stops the ray; with nothing within 80 m, the blast happens 80 m
            // along the aim, even in midair.
            Vector3 point = Physics.Raycast(aimRay, out RaycastHit hit, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? hit.point : aimRay.GetPoint(range);
            new BlastAttack
            {
                // NeverHitSelf keeps the thrower out of its own blast.
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = blastRadius,
                baseDamage = damageCoefficient * damageStat,
                procCoefficient = 1f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericSpecial,
                falloffModel = BlastAttack.FalloffModel.None
            }.Fire();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
