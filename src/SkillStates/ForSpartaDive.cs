/*
 * Carries the character along an arc to the landing point, then on touching ground lands the slam
 * and passes to ForSpartaRecovery. The authority computes the start point, travel time and arc
 * height in OnEnter and steers velocity every tick. OnSerialize and OnDeserialize carry these
 * values to the other peers. Impact acts only on the server and only once: it fires two blasts,
 * spawns effects, calls ShieldWallArena.Spawn and gives nearby allies barrier. OnExit also calls
 * Impact, so leaving the state while grounded still lands the slam, and a time limit returns to
 * main if the ground is never reached.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SpartanMod.Survivors.Spartan.Components;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ForSpartaDive : BaseSkillState
    {
        public Vector3 landingTarget;
        private bool impacted;
        private float maxDiveDuration;
        private Vector3 travelStart;
        private float travelDuration = 0.2f;
        private float arcHeight = 3f;

        public override void OnEnter()
        {
            base.OnEnter();
            const float diveUnitsPerSecond = 100f;
            // Computed on every peer from the straight-line distance: a target 50 units away gives
            // 50/100 + 3 = 3.5, so the six-second floor applies.
            maxDiveDuration = Mathf.Max(6f, Vector3.Distance(landingTarget, characterBody.footPosition) / diveUnitsPerSecond + 3f);
            if (isAuthority)
            {
                travelStart = characterBody.footPosition;
                float horizontalDistance = Vector3.Distance(landingTarget, travelStart);
                // Travel takes one second per 100 units with a 0.2 s floor, so at 50 units it
                // lasts 0.5 s.
                travelDuration = Mathf.Max(0.2f, horizontalDistance / diveUnitsPerSecond);
                // Only the horizontal part of the offset sets the height: 50 units across gives 50
                // × 0.08 = 4, which falls inside the 3 to 6 clamp.
                Vector3 horizontalOffset = Vector3.ProjectOnPlane(landingTarget - travelStart, Vector3.up);
                // The arc scales with horizontal travel distance.
                arcHeight = Mathf.Clamp(horizontalOffset.magnitude * 0.08f, 3f, 6f);
            }
            PlayAnimation("FullBody, Override", "SpartanDive", "Roll.playbackRate", 0.6f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The 0.08 s delay keeps a dive begun while standing from counting as a landing on its
            // first tick. The grounded check runs on every peer, but Impact acts only on the
            // server.
            if (fixedAge >= 0.08f && characterMotor.isGrounded)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.rootMotion = Vector3.zero;
                Impact();
                if (isAuthority)
                {
                    outer.SetNextState(new ForSpartaRecovery());
                }
                return;
            }
            if (!isAuthority)
            {
                return;
            }
            Vector3 toTarget = landingTarget - characterBody.footPosition;
            if (fixedAge < travelDuration)
            {
                // A parabolic height above the straight path to the landing point.
                float progress = Mathf.Clamp01((fixedAge + Time.fixedDeltaTime) / travelDuration);
                // 4 × arcHeight × t × (1 − t) is zero at both ends and equals arcHeight at t =
                // 0.5, so a 4-unit arc peaks 4 units above the midpoint.
                Vector3 intended = Vector3.Lerp(travelStart, landingTarget, progress) + Vector3.up * (4f * arcHeight * progress * (1f - progress));
                // Dividing the gap to the next sampled point by one tick gives the velocity that
                // closes it in one step, capped at 140.
                characterMotor.velocity = Vector3.ClampMagnitude((intended - characterBody.footPosition) / Mathf.Max(0.001f, Time.fixedDeltaTime), 140f);
            }
            else if (toTarget.magnitude > 0.3f)
            {
                // After the planned travel time, the character homes straight on the target at up
                // to 100 units per second without overshooting in one tick; within 0.3 units it
                // just falls at 8.
                characterMotor.velocity = toTarget.normalized * Mathf.Min(100f, toTarget.magnitude / Mathf.Max(0.001f, Time.fixedDeltaTime));
            }
            else
            {
                characterMotor.velocity = Vector3.down * 8f;
            }
            if (fixedAge >= maxDiveDuration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        private void FireBlast(float radius, float coefficient, float force, float procCoefficient)
        {
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = characterBody.footPosition,
                radius = radius,
                baseDamage = damageStat * coefficient,
                baseForce = force,
                bonusForce = Vector3.up * 500f,
                crit = RollCrit(),
                procCoefficient = procCoefficient,
                damageType = DamageTypeCombo.GenericSpecial,
                falloffModel = BlastAttack.FalloffModel.None,
                losType = BlastAttack.LoSType.NearestHit
            }.Fire();
        }

        private void Impact()
        {
            // impacted prevents a second slam when both the landing tick and OnExit reach here on
            // the same instance.
            if (impacted || !NetworkServer.active)
            {
                return;
            }
            impacted = true;

            // The inner blast has radius 10 and twelve times damage; the outer has radius 16, four
            // times damage and half proc. They fire separately, so a target within 10 units is hit
            // by both.
            FireBlast(10f, 12f, 700f, 1f);
            FireBlast(16f, 4f, 1500f, 0.5f);

            Vector3 center = characterBody.footPosition;
            if (SpartanAssets.slamWaveEffect)
            {
                EffectManager.SpawnEffect(SpartanAssets.slamWaveEffect, new EffectData
                {
                    origin = center,
                    rotation = Quaternion.identity,
                    genericFloat = 16f,
                    genericUInt = 1u
                }, true);
            }
            ShieldWallArena.Spawn(center, GetTeam());

            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.teamComponent || body.teamComponent.teamIndex != GetTeam() || !body.healthComponent || !body.healthComponent.alive)
                {
                    continue;
                }
                // Allies whose core lies within 16 units get barrier equal to 15% of their own max
                // health; this includes the caster, whose team always matches.
                if ((body.corePosition - center).sqrMagnitude <= 16f * 16f)
                {
                    body.healthComponent.AddBarrier(body.maxHealth * 0.15f);
                }
            }
            if (SpartanAssets.landingImpactEffect)
            {
                EffectManager.SpawnEffect(SpartanAssets.landingImpactEffect, new EffectData
                {
                    origin = center,
                    scale = 1f,
                    genericFloat = 10f
                }, true);
            }
            else if (SpartanAssets.clearImpactEffect)
            {
                EffectManager.SpawnEffect(SpartanAssets.clearImpactEffect, new EffectData
                {
                    origin = center,
                    scale = 1f
                }, true);
            }
            Util.PlaySound("HenryBombExplosion", gameObject);
        }

        public override void OnExit()
        {
            PlayAnimation("FullBody, Override", "BufferEmpty");
            if (fixedAge >= 0.08f && characterMotor && characterMotor.isGrounded)
            {
                Impact();
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // OnDeserialize reads these back in this same order, so the two methods must stay in
            // step.
            writer.Write(landingTarget);
            writer.Write(travelStart);
            writer.Write(travelDuration);
            writer.Write(arcHeight);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            landingTarget = reader.ReadVector3();
            travelStart = reader.ReadVector3();
            travelDuration = reader.ReadSingle();
            arcHeight = reader.ReadSingle();
        }
    }
}
