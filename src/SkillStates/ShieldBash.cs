/*
 * Performs one shield bash that hits enemies in a wide arc in front of the aim, damages them,
 * lowers their armor and gives the user barrier for each one hit. The hit happens once, at 20% of
 * a duration scaled by attack speed. Hits are gathered on every copy, but damage, buffs and
 * barrier are applied only on the server. A recharge-queue ticket taken on enter is resolved once:
 * by the swing, with whether nothing was hit, or on exit with false if the state ends before the
 * swing.
 */
using EntityStates;
using RoR2;
using RoR2.Orbs;
using System.Collections.Generic;
using SpartanMod.Survivors.Spartan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ShieldBash : BaseSkillState
    {
        const float ArmorReductionDuration = 8f;
        float duration;
        bool hasBashed;
        BashRechargeQueue rechargeQueue;
        BashRechargeQueue.Ticket rechargeTicket;
        public override void OnEnter()
        {
            base.OnEnter();
            rechargeQueue = GetComponent<BashRechargeQueue>();
            if (rechargeQueue) rechargeTicket = rechargeQueue.BeginBash();
            // Example: attack speed 1.1 gives 0.5 seconds, so the hit lands at 0.1 seconds. Attack
            // speed has a floor of 0.1.
            duration = 0.55f / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 0.5f);
            PlayCrossfade("Gesture, Override", "Slash1", "Slash.playbackRate", duration, 0.05f);
            Util.PlayAttackSpeedSound("HenrySwordSwing", gameObject, attackSpeedStat);
        }

        public override void OnExit()
        {
            if (!hasBashed && rechargeQueue)
                rechargeQueue.Resolve(rechargeTicket, false);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasBashed && fixedAge >= duration * 0.2f)
            {
                hasBashed = true;
                Bash();
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        void Bash()
        {
            Ray aimRay = GetAimRay();
            Vector3 center = characterBody.corePosition;
            Vector3 aim = aimRay.direction.normalized;
            // The horizontal part of the aim is the bash's forward direction. When aiming nearly
            // straight up or down, the character's facing is used instead.
            Vector3 horizontal = Vector3.ProjectOnPlane(aim, Vector3.up);
            if (horizontal.sqrMagnitude < 1e-3f) horizontal = Vector3.ProjectOnPlane(characterDirection.forward, Vector3.up);
            horizontal.Normalize();
            // Up is tilted by the same rotation that turns the horizontal forward into the aim.
            // This keeps it perpendicular to the aim, so the height band follows the pitch.
            Quaternion toAim = Quaternion.FromToRotation(horizontal, aim);
            Vector3 up = toAim * Vector3.up;
            Quaternion bashRotation = Quaternion.LookRotation(aim, up);
            Quaternion inverseRotation = Quaternion.Inverse(bashRotation);
            // With the asset present, only the server spawns the networked effect; otherwise each
            // copy builds a local visual.
            if (SpartanAssets.bashSwingEffect)
            {
                if (NetworkServer.active)
                    EffectManager.SpawnEffect(SpartanAssets.bashSwingEffect, new EffectData { origin = center, rotation = bashRotation, scale = 8f, genericFloat = duration * 0.8f }, true);
            }
            else ShieldAttackVisual.CreateBash(center, bashRotation, duration * 0.8f);
            // The half-angle is 100°, with a cosine of about −0.17. The arc therefore covers 200°
            // and skips only a 160° wedge behind.
            float cosHalfAngle = Mathf.Cos(100f * Mathf.Deg2Rad);
            const float maxRange = 8f, halfWall = 6f / 2f;
            HashSet<HealthComponent> bashed = new HashSet<HealthComponent>();
            bool crit = RollCrit();
            // The sphere's radius is sqrt(64 + 9) ≈ 8.54, so it encloses the 8-unit reach at the
            // ±3 edges of the height band.
            foreach (Collider collider in Physics.OverlapSphere(center, Mathf.Sqrt(maxRange * maxRange + halfWall * halfWall), LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtbox = collider.GetComponent<HurtBox>();
                if (!hurtbox) continue;
                HealthComponent health = hurtbox.healthComponent;
                if (!health || !health.alive || health == healthComponent || bashed.Contains(health) || !health.body || !health.body.teamComponent)
                    continue;
                if (!TeamMask.GetUnprotectedTeams(GetTeam()).HasTeam(health.body.teamComponent.teamIndex)) continue;
                // The collider's closest point is taken into the bash frame, where x and z span
                // the swing plane and z points along the aim.
                Vector3 closest = collider.ClosestPoint(center), local = inverseRotation * (closest - center);
                float tangential = Mathf.Sqrt(local.x * local.x + local.z * local.z);
                // A point beyond 8 units or outside the arc is skipped. A point almost at the
                // center, with the user inside the collider, always counts.
                if (tangential > maxRange || (tangential > 1e-3f && local.z / tangential < cosHalfAngle)) continue;
                // World geometry between the user and the target blocks the hit.
                if (Physics.Linecast(center, closest, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;

                if (collider)
                {
                    Bounds bounds = collider.bounds;
                    // Projects the collider's bounding box onto the bash up axis. The target is
                    // skipped only if the whole projection lies outside ±3.
                    float boundsCenter = Vector3.Dot(bounds.center - center, up);
                    float boundsExtent = Mathf.Abs(up.x) * bounds.extents.x + Mathf.Abs(up.y) * bounds.extents.y + Mathf.Abs(up.z) * bounds.extents.z;
                    if (boundsCenter + boundsExtent < -halfWall || boundsCenter - boundsExtent > halfWall) continue;
                }
                else if (local.y < -halfWall || local.y > halfWall) continue;
                bashed.Add(health);
                // Clients stop here. Recording the target above still counts it for the recharge
                // and barrier results.
                if (!NetworkServer.active) continue;
                Vector3 away = Vector3.ProjectOnPlane(health.transform.position - center, Vector3.up);
                if (away.sqrMagnitude < 0.01f) away = horizontal;
                CharacterMotor motor = health.GetComponent<CharacterMotor>(); Rigidbody body = health.GetComponent<Rigidbody>();
                // Force scales with mass (floor 1, default 100) and is capped at 24000. Example:
                // mass 100 gives (12 out, 7 up) × 100, about 1390, and the cap starts to bind near
                // mass 1730.
                float mass = motor ? motor.mass : body ? body.mass : 100f;
                Vector3 force = Vector3.ClampMagnitude((away.normalized * 12f + Vector3.up * 7f) * Mathf.Max(1f, mass), 24000f);
                DamageInfo damageInfo = new DamageInfo { attacker = gameObject, inflictor = gameObject, damage = 3f * damageStat, crit = crit, damageType = DamageTypeCombo.GenericSecondary, damageColorIndex = DamageColorIndex.Default, procCoefficient = 1f, position = hurtbox.transform.position, force = force };
                damageInfo.procChainMask = default;
                health.TakeDamage(damageInfo);
                // Armor reduction lasts 8 seconds and is applied only when the damage was not
                // rejected and the target survived.
                if (!damageInfo.rejected && health.alive && health.body)
                    health.body.AddTimedBuff(RoR2Content.Buffs.Pulverized, ArmorReductionDuration);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
                if (SpartanAssets.swordHitImpactEffect)
                    EffectManager.SpawnEffect(SpartanAssets.swordHitImpactEffect, new EffectData { origin = damageInfo.position, rotation = Quaternion.LookRotation(-aimRay.direction) }, true);
            }
            // True here means the bash hit nothing.
            if (rechargeQueue)
                rechargeQueue.Resolve(rechargeTicket, bashed.Count == 0);
            // Barrier is 5% of max health per enemy hit, capped at 15% from three enemies on.
            if (NetworkServer.active && healthComponent && bashed.Count > 0)
                healthComponent.AddBarrier(characterBody.maxHealth * Mathf.Min(0.15f, 0.05f * bashed.Count));
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
