/*
 * A single sword swing: a third of the way in, every enemy inside the model's "SwordGroup"
 * hitboxes takes 280% damage once. Each hitbox is a box the size of its transform's scale.
 * Attack speed shortens the swing.
 */
using EntityStates;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class SlashCombo : BaseSkillState
    {
        /// <summary>
        /// Copied from SpartanStaticValues once, when the class is first used; a later change to
        /// that value does not reach this field.
        /// </summary>
        public static float damageCoefficient = SpartanStaticValues.swordDamageCoefficient;
        public static float baseDuration = 1f;
        public static float attackStartFraction = 0.3f;

        private float duration;
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed divides the length: at 2.0 attack speed the swing lasts 0.5 s and hits
            // at 0.15 s, with the 0.3 start fraction.
            duration = baseDuration / attackSpeedStat;
            // The playback-rate parameter is driven by duration, so the animation fits the
            // shortened swing; 0.05 s is the crossfade time.
            PlayCrossfade("Gesture, Override", "Slash1", "Slash.playbackRate", duration, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // hasFired is set on every machine, before the authority check, so the swing runs at
            // most once per state.
            if (!hasFired && fixedAge >= duration * attackStartFraction)
            {
                hasFired = true;
                if (isAuthority)
                {
                    Swing();
                }
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Swing()
        {
            Transform model = GetModelTransform();
            // A missing model, or no group named SwordGroup, makes the swing do nothing.
            HitBoxGroup group = model ? model.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == "SwordGroup") : null;
            if (!group)
            {
                return;
            }
            TeamIndex team = GetTeam();
            // One crit roll covers every target of this swing.
            bool crit = RollCrit();
            // Records each HealthComponent already hit, so a body with several hurt boxes, or
            // inside several hitboxes, is damaged once.
            var struck = new HashSet<HealthComponent>();
            foreach (HitBox hitBox in group.hitBoxes)
            {
                Transform box = hitBox.transform;
                // OverlapBox takes half extents, so half the lossy scale gives a box the size of
                // the hitbox; Collide keeps trigger colliders in the query.
                foreach (Collider collider in Physics.OverlapBox(box.position, box.lossyScale * 0.5f, box.rotation, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
                {
                    HurtBox hurtBox = collider.GetComponent<HurtBox>();
                    HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                    // struck.Add comes last, so only a body that passes the self, alive and team
                    // checks is recorded; a repeat returns false and is skipped.
                    if (!health || health == healthComponent || !health.alive || hurtBox.teamIndex == team || !struck.Add(health))
                    {
                        continue;
                    }
                    var damageInfo = new DamageInfo
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        damage = damageCoefficient * damageStat,
                        crit = crit,
                        procCoefficient = 1f,
                        position = collider.transform.position,
                        damageType = DamageTypeCombo.GenericPrimary
                    };
                    health.TakeDamage(damageInfo);
                    // Raised after the damage, so on-hit item effects see the same DamageInfo.
                    GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                    GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
