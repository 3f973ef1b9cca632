/*
 * Swings the shield in a wide arc in front of the character, damaging, knocking back and applying
 * Pulverized to enemies caught in it. OnEnter takes a ticket from BashRechargeQueue and sets the
 * timing from attack speed. FixedUpdate runs Bash once, at 40% of the duration, and leaves at the
 * end. Bash finds targets with a sphere overlap and filters them by team, horizontal range, angle,
 * a clear line and a vertical band, all in a frame tilted with the aim. On the server it then
 * deals damage and gives the caster barrier per target hit. The ticket is resolved exactly once,
 * by Bash or by OnExit if the swing never fired.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SpartanMod.Survivors.Spartan.Components;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ShieldBash : BaseSkillState
    {
        private const float ArmorReductionDuration = 8f;
        private float duration;
        private bool hasBashed;
        private BashRechargeQueue rechargeQueue;
        private BashRechargeQueue.Ticket rechargeTicket;

        public override void OnEnter()
        {
            base.OnEnter();
            rechargeQueue = GetComponent<BashRechargeQueue>();
            if (rechargeQueue)
            {
                rechargeTicket = rechargeQueue.BeginBash();
            }
            // Attack speed shortens the swing: at 1.1 it lasts 0.5 s and hits at 0.2 s. The 0.1
            // floor keeps a zero stat from dividing by zero.
            duration = 0.55f / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 0.5f, false);
            PlayCrossfade("Gesture, Override", "Slash1", "Slash.playbackRate", duration, 0.05f);
            Util.PlayAttackSpeedSound("HenrySwordSwing", gameObject, attackSpeedStat);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Runs on every peer; damage, networked effects and barrier inside Bash still check
            // NetworkServer.active.
            if (!hasBashed && fixedAge >= duration * 0.4f)
            {
                hasBashed = true;
                Bash();
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        private void Bash()
        {
            Ray aimRay = GetAimRay();
            Vector3 origin = characterBody.corePosition;
            Vector3 aimDirection = aimRay.direction.normalized;
            Vector3 horizontalAim = Vector3.ProjectOnPlane(aimDirection, Vector3.up);
            // Aiming straight up or down leaves almost no horizontal part, so the facing direction
            // is used instead.
            if (horizontalAim.sqrMagnitude < 0.001f)
            {
                horizontalAim = Vector3.ProjectOnPlane(characterDirection.forward, Vector3.up);
            }
            horizontalAim.Normalize();
            // Rotating world up by the pitch between the flat aim and the real aim gives an up
            // axis that tilts with the aim. The bash frame's z is the aim and its y is this axis.
            Vector3 verticalAxis = Quaternion.FromToRotation(horizontalAim, aimDirection) * Vector3.up;
            Quaternion bashRotation = Quaternion.LookRotation(aimDirection, verticalAxis);
            Quaternion inverseBashRotation = Quaternion.Inverse(bashRotation);
            if (SpartanAssets.bashSwingEffect)
            {
                if (NetworkServer.active)
                {
                    EffectManager.SpawnEffect(SpartanAssets.bashSwingEffect, new EffectData
                    {
                        origin = origin,
                        rotation = bashRotation,
                        scale = 8f,
                        genericFloat = duration * 0.6f
                    }, true);
                }
            }
            else
            {
                ShieldAttackVisual.CreateBash(origin, bashRotation, duration * 0.6f);
            }

            // A radius of √73 ≈ 8.54 reaches the corners of the 8-unit range and the ±3 height
            // band, since 8² + 3² = 73.
            float radius = Mathf.Sqrt(73f);
            // A 100° half-angle makes the arc 200° wide; cos 100° ≈ −0.17, so targets slightly
            // behind the sideways line still pass.
            float cosHalfAngle = Mathf.Cos(Mathf.Deg2Rad * 100f);
            Collider[] candidates = Physics.OverlapSphere(origin, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            // One victim can own several hurtboxes. The set limits each victim to one hit, and its
            // count drives the recharge result and the barrier.
            HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
            bool crit = RollCrit();
            foreach (Collider candidateCollider in candidates)
            {
                HurtBox hurtBox = candidateCollider.GetComponent<HurtBox>();
                if (!hurtBox)
                {
                    continue;
                }
                HealthComponent victim = hurtBox.healthComponent;
                if (!victim || !victim.alive || victim == healthComponent || hit.Contains(victim) ||
                    !victim.body || !victim.body.teamComponent)
                {
                    continue;
                }
                // Skips any team that this caster's team cannot hurt.
                if (!TeamMask.GetUnprotectedTeams(GetTeam()).HasTeam(victim.body.teamComponent.teamIndex))
                {
                    continue;
                }

                Vector3 victimPoint = candidateCollider.ClosestPoint(origin);
                // Expresses the nearest point in the bash frame, with z along the aim and y along
                // the tilted up axis.
                Vector3 localPoint = inverseBashRotation * (victimPoint - origin);
                float horizontalDistance = Mathf.Sqrt(localPoint.x * localPoint.x + localPoint.z * localPoint.z);
                if (horizontalDistance > 8f)
                {
                    continue;
                }
                // Very close targets can make the angular arc numerically vacuous;
                // they remain within the stated range and height envelope.
                if (horizontalDistance > 0.001f && localPoint.z / horizontalDistance < cosHalfAngle)
                {
                    continue;
                }
                // Any world geometry between the centre and the target blocks the hit.
                if (Physics.Linecast(origin, victimPoint, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    continue;
                }
                // The collider's bounds provide the vertical clamp.
                if (candidateCollider)
                {
                    Bounds bounds = candidateCollider.bounds;
                    // colliderMin holds the projection of the bounds centre onto the tilted axis,
                    // and colliderExtent holds the bounds' half-size along it. The target is
                    // dropped only when that whole interval lies outside ±3.
                    float colliderMin = Vector3.Dot(bounds.center - origin, verticalAxis);
                    float colliderExtent = Mathf.Abs(verticalAxis.x) * bounds.extents.x +
                        Mathf.Abs(verticalAxis.y) * bounds.extents.y +
                        Mathf.Abs(verticalAxis.z) * bounds.extents.z;
                    if (colliderMin + colliderExtent < -3f || colliderMin - colliderExtent > 3f)
                    {
                        continue;
                    }
                }
                else if (localPoint.y < -3f || localPoint.y > 3f)
                {
                    continue;
                }

                hit.Add(victim);
                if (NetworkServer.active)
                {
                    DamageTypeCombo damageType = DamageTypeCombo.GenericSecondary;
                    Vector3 horizontal = Vector3.ProjectOnPlane(victim.transform.position - origin, Vector3.up);
                    if (horizontal.sqrMagnitude < 0.01f)
                    {
                        horizontal = horizontalAim;
                    }
                    CharacterMotor motor = victim.GetComponent<CharacterMotor>();
                    Rigidbody rb = victim.GetComponent<Rigidbody>();
                    // The push is scaled by mass; 100 is used when the victim has neither a motor
                    // nor a rigidbody.
                    float mass = motor ? motor.mass : (rb ? rb.mass : 100f);
                    // The direction has length √(12² + 7²) ≈ 13.9, so a mass-100 enemy gets about
                    // 1389; the 24000 cap is reached near mass 1728.
                    Vector3 force = Vector3.ClampMagnitude((horizontal.normalized * 12f + Vector3.up * 7f) * Mathf.Max(1f, mass), 24000f);
                    var info = new DamageInfo
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        damage = 3f * damageStat,
                        crit = crit,
                        damageType = damageType,
                        damageColorIndex = DamageColorIndex.Default,
                        procCoefficient = 1f,
                        position = hurtBox.transform.position,
                        force = force
                    };
                    DamageInfo finalInfo = info;
                    victim.TakeDamage(finalInfo);
                    // Pulverized lasts eight seconds and is added only if the hit was not rejected
                    // and the victim survived.
                    if (!finalInfo.rejected && victim.alive && victim.body)
                    {
                        victim.body.AddTimedBuff(RoR2Content.Buffs.Pulverized, ArmorReductionDuration);
                    }
                    GlobalEventManager.instance.OnHitEnemy(finalInfo, victim.gameObject);
                    GlobalEventManager.instance.OnHitAll(finalInfo, victim.gameObject);
                    if (SpartanAssets.swordHitImpactEffect)
                    {
                        EffectManager.SpawnEffect(SpartanAssets.swordHitImpactEffect, new EffectData
                        {
                            origin = finalInfo.position,
                            rotation = Quaternion.LookRotation(-aimRay.direction)
                        }, true);
                    }
                }
            }
            if (rechargeQueue)
            {
                // Passes true exactly when the bash hit nothing.
                rechargeQueue.Resolve(rechargeTicket, hit.Count == 0);
            }
            if (NetworkServer.active && healthComponent && hit.Count > 0)
            {
                // Barrier is 5% of max health per target, capped at 15%: one hit gives 5%, and
                // three or more give 15%.
                healthComponent.AddBarrier(characterBody.maxHealth * Mathf.Min(0.15f, 0.05f * hit.Count));
            }
        }

        public override void OnExit()
        {
            // If the state ends before the swing fired, the ticket is still resolved, with false.
            if (!hasBashed && rechargeQueue)
            {
                rechargeQueue.Resolve(rechargeTicket, false);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

    }
}
