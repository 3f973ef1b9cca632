/*
 * Drives a three-stage leap: an aiming state holds the character still in the air and picks a
 * ground point below, a dive state carries the body there along an arc, and a recovery state
 * briefly holds it still. The aim state passes the chosen point to the dive through its public
 * landingTarget field. The dive serializes that point and its trajectory values so every copy runs
 * with the same numbers. Damage, barrier, effects and the arena spawn run once, on the server, the
 * first time the dive touches ground.
 */
using EntityStates;
using EntityStates.Huntress;
using RoR2;
using RoR2.Orbs;
using SpartanMod.Survivors.Spartan.Components;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.CameraTargetParams;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ForSpartaAim : BaseSkillState
    {
        /// <summary>
        /// Saved on enter and restored on exit, because aiming sets gravity to zero to hold the
        /// body in place.
        /// </summary>
        float originalGravityScale;
        GameObject indicator;
        Vector3 selectedTarget;
        /// <summary>
        /// Result of the last authority raycast; the dive can only be entered while this is true.
        /// </summary>
        bool validTarget;
        /// <summary>
        /// These become true once the key is seen up, so the press that opened this state cannot
        /// also launch the dive.
        /// </summary>
        bool releasedSpecial;
        bool releasedPrimary;
        SpartaPrimaryOverride primaryOverride;
        AimRequest aimRequest;

        public override void OnEnter()
        {
            base.OnEnter();
            primaryOverride = GetComponent<SpartaPrimaryOverride>();
            // Paired with EndAiming in OnExit, which runs however the state ends.
            if (primaryOverride) primaryOverride.BeginAiming();
            originalGravityScale = characterMotor.gravityScale;
            characterMotor.gravityScale = 0f;
            characterMotor.velocity = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            StartAimMode(6f);
            if (cameraTargetParams) aimRequest = cameraTargetParams.RequestAimType(AimType.Aura);
            // The indicator exists only on the authority and stays hidden until the first valid
            // target is found.
            if (isAuthority && ArrowRain.areaIndicatorPrefab)
            {
                indicator = Object.Instantiate(ArrowRain.areaIndicatorPrefab);
                indicator.transform.localScale = Vector3.one * 10f;
                indicator.SetActive(false);
            }
        }

        void UpdateTarget()
        {
            // A point counts only if the ray hits world geometry facing mostly up (normal y of at
            // least 0.2), lies within 80 units horizontally (compared squared, against 6400) and
            // sits more than 0.25 below the feet. Example: flat ground 60 units out and 10 lower
            // passes, while the same ground 90 units out fails.
            validTarget = Physics.Raycast(GetAimRay(), out RaycastHit hit, float.PositiveInfinity, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) &&
                hit.normal.y >= 0.2f && Vector3.ProjectOnPlane(hit.point - characterBody.footPosition, Vector3.up).sqrMagnitude <= 80f * 80f &&
                hit.point.y < characterBody.footPosition.y - 0.25f;
            if (validTarget)
            {
                selectedTarget = hit.point;
                if (indicator)
                {
                    // Lifted 0.05 along the normal and turned to match the surface, so it lies on
                    // slopes instead of inside them.
                    indicator.transform.position = hit.point + hit.normal * 0.05f;
                    indicator.transform.up = hit.normal;
                }
            }
            // While aim is invalid the indicator is hidden, but selectedTarget keeps the last
            // valid point.
            if (indicator) indicator.SetActive(validTarget);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Cleared every tick on all copies so the body hovers for the whole aim.
            characterMotor.velocity = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            if (!isAuthority) return;
            UpdateTarget();
            if (inputBank && !inputBank.skill4.down) releasedSpecial = true;
            if (inputBank && !inputBank.skill1.down) releasedPrimary = true;
            // A launch needs a fresh press of special or primary, made after that key was released
            // and at least 0.1 seconds in.
            bool newLaunchInput = inputBank && fixedAge >= 0.1f &&
                ((releasedSpecial && inputBank.skill4.justPressed) || (releasedPrimary && inputBank.skill1.justPressed));
            // At 5 seconds the dive starts on its own if a target is valid; otherwise the skill
            // ends with no dive.
            if ((newLaunchInput || fixedAge >= 5f) && validTarget)
            {
                outer.SetNextState(new ForSpartaDive { landingTarget = selectedTarget });
            }
            else if (fixedAge >= 5f) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (primaryOverride) primaryOverride.EndAiming();
            if (characterMotor) characterMotor.gravityScale = originalGravityScale;
            if (indicator) Object.Destroy(indicator);
            // Releases the camera aim mode requested in OnEnter.
            aimRequest?.Dispose();
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    public class ForSpartaConfirm : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority) outer.SetNextStateToMain();
        }
    }

    public class ForSpartaDive : BaseSkillState
    {
        public Vector3 landingTarget;

        /// <summary>
        /// Impact can be reached from both FixedUpdate and OnExit, and this flag keeps it to one
        /// run.
        /// </summary>
        private bool impacted;
        private float maxDiveDuration;
        private float travelDuration = 0.2f;
        private float arcHeight = 3f;
        private Vector3 travelStart;

        public override void OnEnter()
        {
            base.OnEnter();
            // Timeout computed on every copy: at least 6 seconds, longer for far targets. Example:
            // 500 units gives 500 / 100 + 3 = 8 seconds.
            maxDiveDuration = Mathf.Max(6f, Vector3.Distance(landingTarget, characterBody.footPosition) / 100f + 3f);
            // The trajectory is computed on the authority only; other copies receive it through
            // OnDeserialize.
            if (isAuthority)
            {
                travelStart = characterBody.footPosition;
                float horizontalDistance = Vector3.Distance(landingTarget, travelStart);
                // Travels at 100 units per second, with a 0.2 second minimum. Example: 50 units
                // takes 0.5 seconds.
                travelDuration = Mathf.Max(0.2f, horizontalDistance / 100f);
                float flatDistance = Vector3.ProjectOnPlane(landingTarget - travelStart, Vector3.up).magnitude;
                // The arc peak is 8% of the horizontal distance, clamped to 3–6. Example: 50 units
                // gives 4, and 20 units gives 1.6, raised to 3.
                arcHeight = Mathf.Clamp(flatDistance * 0.08f, 3f, 6f);
            }
            PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", 0.6f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Touching ground after the first 0.08 seconds ends the dive on every copy. Momentum
            // is cleared, Impact runs (it acts only on the server), and the authority moves on to
            // recovery.
            if (fixedAge >= 0.08f && characterMotor.isGrounded)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.rootMotion = Vector3.zero;
                Impact();
                if (isAuthority) outer.SetNextState(new ForSpartaRecovery());
                return;
            }
            if (!isAuthority) return;
            Vector3 toTarget = landingTarget - characterBody.footPosition;
            if (fixedAge < travelDuration)
            {
                // Progress is taken one tick ahead, so this tick's velocity carries the body to
                // where the path should be at the tick's end. The 4·p·(1−p)·arcHeight term is zero
                // at both ends and equals arcHeight at p = 0.5.
                float travelProgress = Mathf.Clamp01((fixedAge + Time.fixedDeltaTime) / travelDuration);
                Vector3 predictedPosition = Vector3.Lerp(travelStart, landingTarget, travelProgress) + Vector3.up * travelProgress * (1f - travelProgress) * 4f * arcHeight;
                // The displacement is divided by the tick length to give a velocity, capped at
                // 140.
                characterMotor.velocity = Vector3.ClampMagnitude((predictedPosition - characterBody.footPosition) / Mathf.Max(0.001f, Time.fixedDeltaTime), 140f);
            }
            else if (toTarget.magnitude > 0.3f)
            {
                // If travel time is over and the body has not arrived, it heads straight at the
                // target at up to 100. It slows near the end so one tick never carries it past.
                characterMotor.velocity = toTarget.normalized * Mathf.Min(100f, toTarget.magnitude / Mathf.Max(0.001f, Time.fixedDeltaTime));
            }
            else
            {
                // Within 0.3 units, a steady downward push settles the body so the grounded check
                // can fire.
                characterMotor.velocity = Vector3.down * 8f;
            }
            // Reaching the timeout ends the skill without impact or recovery.
            if (fixedAge >= maxDiveDuration) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Blast with no falloff, a fixed upward bonus force, and no damage to the caster.
        /// </summary>
        void FireBlast(float radius, float coefficient, float force, float procCoefficient)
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

        void Impact()
        {
            if (impacted || !NetworkServer.active) return;
            impacted = true;
            // Two rings: inside 10 units foes take 12× damage at full proc, and out to 16 they
            // take 4× at half proc. A foe within 10 is inside both blasts and takes both hits.
            FireBlast(10f, 12f, 700f, 1f);
            FireBlast(16f, 4f, 1500f, 0.5f);
            Vector3 center = characterBody.footPosition;
            if (SpartanAssets.slamWaveEffect)
                EffectManager.SpawnEffect(SpartanAssets.slamWaveEffect, new EffectData { origin = center, rotation = Quaternion.identity, genericFloat = 16f, genericUInt = 1 }, true);
            ShieldWallArena.Spawn(center, GetTeam());
            // Every living body on the caster's team, the caster included, whose core is within 16
            // units gains barrier equal to 15% of its max health.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.teamComponent || body.teamComponent.teamIndex != GetTeam() || !body.healthComponent || !body.healthComponent.alive) continue;
                if ((body.corePosition - center).sqrMagnitude <= 16f * 16f) body.healthComponent.AddBarrier(body.maxHealth * 0.15f);
            }
            // Falls back to the clear impact effect when the landing effect asset is absent.
            if (SpartanAssets.landingImpactEffect)
                EffectManager.SpawnEffect(SpartanAssets.landingImpactEffect, new EffectData { origin = center, scale = 1f, genericFloat = 10f }, true);
            else if (SpartanAssets.clearImpactEffect)
                EffectManager.SpawnEffect(SpartanAssets.clearImpactEffect, new EffectData { origin = center, scale = 1f }, true);
            Util.PlaySound("HenryBombExplosion", gameObject);
        }

        public override void OnExit()
        {
            // Covers leaving the state while grounded before FixedUpdate ran Impact; the impacted
            // flag stops a second run.
            if (fixedAge >= 0.08f && characterMotor && characterMotor.isGrounded) Impact();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
        /// <summary>
        /// The write order must match the read order in OnDeserialize.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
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

    public class ForSpartaRecovery : BaseSkillState
    {
        /// <summary>
        /// Used on enter and again every tick, so the body stays pinned for the whole recovery.
        /// </summary>
        void StopMomentum()
        {
            if (!characterMotor) return;
            characterMotor.velocity = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.rootMotion = Vector3.zero;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            StopMomentum();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StopMomentum();
            // Recovery lasts 0.25 seconds.
            if (isAuthority && fixedAge >= 0.25f) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Only a death-level interrupt can cut recovery short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
