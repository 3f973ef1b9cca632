/*
 * Runs the ground slam as two entity states. ShieldSlam hops for 0.22 s, then drives the body down
 * at up to 80 units per second. It steers sideways toward the walkable point under the live aim
 * ray and lands by its own downward raycast or when the motor reports ground. Landing stops all
 * motion and calls Impact, which runs once and only on the server. Impact fires a stunning blast
 * and adds a shockwave whose damage grows with the fall height and the path length travelled.
 * ShieldSlamRecovery then pins the body still for 0.1 s before returning to the main state.
 */
using EntityStates;
using RoR2;
using SpartanMod.Survivors.Spartan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ShieldSlam : BaseSkillState
    {
        /// <summary>
        /// Horizontal part of the velocity. The authority keeps it across steps and steers it
        /// toward the landing target.
        /// </summary>
        private Vector3 horizontalVelocity;
        /// <summary>
        /// Flattened aim direction taken at entry and handed to the shockwave on impact.
        /// </summary>
        private Vector3 shockwaveDirection;
        private Vector3 previousPosition;
        /// <summary>
        /// Walkable point under the aim ray. It is used only while hasLandingTarget is set, and a
        /// later ray that finds nothing keeps the last good point.
        /// </summary>
        private Vector3 landingTarget;
        private bool hasLandingTarget;
        /// <summary>
        /// Cap on the horizontal steering speed. It is set once at entry on the authority and sent
        /// to other peers.
        /// </summary>
        private float steeringSpeedLimit;
        private const float HopDuration = 0.22f;
        /// <summary>
        /// A hit counts as ground only when its normal has at least this upward component.
        /// </summary>
        private const float WalkableGroundDot = 0.2f;
        // Descent speed; the multiplier scales the lateral steering limit.
        private const float DescentSpeed = 80f;
        private const float DescentSpeedMultiplier = DescentSpeed / 35f;
        /// <summary>
        /// Highest core height seen, from the fall tracker at entry and from every later step. It
        /// is measured on each peer and is not serialized.
        /// </summary>
        private float peakHeight;
        /// <summary>
        /// Path length of the core position, summed on every step, including the hop.
        /// </summary>
        private float travel;
        /// <summary>
        /// Makes Impact run at most once, whether it is reached from FixedUpdate or from OnExit.
        /// </summary>
        private bool impacted;

        public override void OnEnter()
        {
            base.OnEnter();
            SpartanFallTracker tracker = GetComponent<SpartanFallTracker>();
            if (tracker) tracker.ProtectLanding();
            shockwaveDirection = Vector3.ProjectOnPlane(GetAimRay().direction, Vector3.up).normalized;
            if (shockwaveDirection.sqrMagnitude < 0.01f) shockwaveDirection = characterDirection.forward;
            previousPosition = characterBody.corePosition;
            // Taking the tracker's airPeak lets height gained before the slam began count toward
            // the fall.
            peakHeight = tracker ? Mathf.Max(tracker.airPeak, previousPosition.y) : previousPosition.y;
            if (isAuthority)
            {
                horizontalVelocity = Vector3.ProjectOnPlane(characterMotor.velocity, Vector3.up);
                // Example: with move speed 7 and horizontal speed 10, max(35, 10) × 80/35 = 80, so
                // the steering limit equals the descent speed.
                steeringSpeedLimit = Mathf.Max(moveSpeedStat * 5f, horizontalVelocity.magnitude) * DescentSpeedMultiplier;
                // The first landing guess comes from the aim ray, up to 1000 m, against world
                // geometry only.
                if (Physics.Raycast(GetAimRay(), out RaycastHit landingHit, 1000f,
                                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    if (landingHit.normal.y >= WalkableGroundDot)
                    {
                        landingTarget = landingHit.point;
                        hasLandingTarget = true;
                    }
                    // A steep surface may have a walkable ledge just below its face.
                    else if (Physics.Raycast(landingHit.point + landingHit.normal * 0.5f + Vector3.up * 0.5f,
                                             Vector3.down, out RaycastHit revealedEdgeHit, 100f,
                                             LayerIndex.world.mask, QueryTriggerInteraction.Ignore) &&
                             revealedEdgeHit.normal.y >= WalkableGroundDot)
                    {
                        landingTarget = revealedEdgeHit.point;
                        hasLandingTarget = true;
                    }
                }
                // Hop upward while keeping the current horizontal speed; force the
                // motor off the ground for the hop so it is not snapped back down.
                characterMotor.Motor.ForceUnground(HopDuration);
                // The hop adds 10 upward and keeps the current horizontal speed.
                characterMotor.velocity = horizontalVelocity + (Vector3.up * 10f);
            }
            PlayAnimation("FullBody, Override", "SpartanSlamFall", "Roll.playbackRate", 0.6f, 0f);
            Util.PlaySound("HenryRoll", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Vector3 position = characterBody.corePosition;
            travel += Vector3.Distance(position, previousPosition);
            previousPosition = position;
            peakHeight = Mathf.Max(peakHeight, position.y);
            // Checked on every peer. Landing is accepted from 0.24 s, just after the 0.22 s hop,
            // so the ground under the take-off point does not end the slam. Impact does nothing
            // off the server, and only the authority switches state.
            if (fixedAge >= 0.24f && characterMotor.isGrounded)
            {
                StopMomentum();
                Impact();
                if (isAuthority) outer.SetNextState(new ShieldSlamRecovery());
                return;
            }
            // Steering and the descent run only on the authority, once the hop is over.
            if (isAuthority && fixedAge >= HopDuration)
            {
                // Re-target the landing point along the live aim ray.
                if (Physics.Raycast(GetAimRay(), out RaycastHit landingHit, 1000f,
                                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore) &&
                    landingHit.normal.y >= WalkableGroundDot)
                {
                    landingTarget = landingHit.point;
                    hasLandingTarget = true;
                }
                float descentSpeed = DescentSpeed;
                if (hasLandingTarget)
                {
                    Vector3 toLanding = Vector3.ProjectOnPlane(landingTarget - characterBody.footPosition, Vector3.up);
                    float height = Mathf.Max(0f, characterBody.footPosition.y - landingTarget.y);
                    // Time to land is the larger of a full-speed drop and the horizontal run at
                    // the steering limit, at least 0.08 s. Example: height 20, distance 40, limit
                    // 80 gives max(0.25, 0.5) = 0.5 s, so the descent is 20/0.5 = 40.
                    float time = Mathf.Max(0.08f, Mathf.Max(height / DescentSpeed,
                                                      toLanding.magnitude / Mathf.Max(1f, steeringSpeedLimit)));
                    // The clamp keeps the descent between 8 and 80 units per second, even when the
                    // target is level with or above the feet.
                    descentSpeed = Mathf.Clamp(height / time, 8f, DescentSpeed);
                    // Steer the horizontal velocity toward the landing point so it
                    // arrives there in the same time as the descent.
                    Vector3 desiredHorizontal = Vector3.ClampMagnitude(toLanding / time, steeringSpeedLimit);
                    // The blend moves only part of the way on each step. At a 0.02 s step the
                    // weight is 0.02 × 12 × 2.29, about 0.55.
                    horizontalVelocity = Vector3.Lerp(horizontalVelocity, desiredHorizontal,
                                                      Mathf.Clamp01(Time.fixedDeltaTime * 12f * DescentSpeedMultiplier));
                    // Hard cap: never move further in one fixed step than the
                    // remaining horizontal distance, so the landing is not overshot.
                    horizontalVelocity = Vector3.ClampMagnitude(horizontalVelocity,
                                        toLanding.magnitude / Mathf.Max(0.001f, Time.fixedDeltaTime));
                }
                // With no landing target the horizontal velocity is left unchanged and the body
                // drops at the full 80.
                Vector3 v = horizontalVelocity;
                v.y = -descentSpeed;
                characterMotor.moveDirection = Vector3.zero;
                Vector3 currentFoot = characterBody.footPosition;
                // Where the feet would be after one more step at the intended velocity.
                Vector3 nextFoot = currentFoot + v * Time.fixedDeltaTime;
                RaycastHit contact;
                // Sweep the vertical motion ourselves and, on contact, place the
                // body on the terrain and land right away.
                if (Physics.Raycast(new Vector3(nextFoot.x, currentFoot.y + 0.5f, nextFoot.z),
                                    Vector3.down, out contact,
                                    Mathf.Max(0.6f, currentFoot.y - nextFoot.y + 0.55f),
                                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore) &&
                    contact.normal.y >= WalkableGroundDot &&
                    nextFoot.y <= contact.point.y + 0.05f)
                {
                    characterMotor.Motor.SetPosition(
                        transform.position + contact.point + Vector3.up * 0.05f - currentFoot, true);
                    StopMomentum();
                    Impact();
                    outer.SetNextState(new ShieldSlamRecovery());
                    return;
                }
                characterMotor.velocity = v;
            }
            // A slam that never lands returns to the main state after 8 s.
            if (isAuthority && fixedAge >= 8f) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Clears velocity, input movement and root motion so nothing carries into the next state.
        /// </summary>
        private void StopMomentum()
        {
            if (!characterMotor) return;
            characterMotor.velocity = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.rootMotion = Vector3.zero;
        }

        private void Impact()
        {
            // On clients this returns early and does not set impacted, so only the server marks
            // the slam as resolved.
            if (impacted || !NetworkServer.active)
                return;
            impacted = true;

            // The shockwave grows with the fall height and the distance travelled.
            float fallHeight = Mathf.Max(0f, peakHeight - characterBody.corePosition.y);
            // Example: a 20 m fall over 30 m of path gives 3 + 3 + 1.5 = 7.5 times damage. The
            // coefficient is clamped between 3 and 10.
            float shockwaveCoefficient = Mathf.Clamp(3f + fallHeight * 0.15f + travel * 0.05f, 3f, 10f);

            DamageTypeCombo damageType = DamageTypeCombo.GenericUtility;
            // Adds a 1 s stun to the blast's generic utility damage type.
            damageType.damageType |= DamageType.Stun1s;

            new BlastAttack
            {
                // The blast deals 6 times damage over a 3.75 m radius with no falloff, and it
                // never hits the caster.
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = characterBody.footPosition,
                radius = 3.75f,
                baseDamage = damageStat * 6f,
                baseForce = 700f,
                bonusForce = Vector3.up * 300f,
                crit = RollCrit(),
                procCoefficient = 1f,
                damageType = damageType,
                falloffModel = BlastAttack.FalloffModel.None,
                losType = BlastAttack.LoSType.NearestHit
            }.Fire();

            // The shockwave starts at the feet, follows the aim direction flattened at entry, and
            // rolls its own crit.
            gameObject.AddComponent<ShieldSlamShockwave>().Begin(characterBody.footPosition, shockwaveDirection,
                                                                 damageStat * shockwaveCoefficient, GetTeam(), RollCrit());

            // The landing effect is preferred and sized to the 3.75 m blast radius. The plain
            // impact effect is used only when that asset is missing.
            if (SpartanAssets.landingImpactEffect)
            {
                EffectManager.SpawnEffect(SpartanAssets.landingImpactEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = 0.375f,
                    genericFloat = 3.75f
                }, true);
                return;
            }
            if (SpartanAssets.clearImpactEffect)
            {
                EffectManager.SpawnEffect(SpartanAssets.clearImpactEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = 0.4f
                }, true);
            }
        }

        public override void OnExit()
        {
            PlayAnimation("FullBody, Override", "BufferEmpty");
            // Landing on the same step as an interrupt still triggers the impact. The impacted
            // flag stops a second blast when FixedUpdate has already fired it.
            if (fixedAge >= HopDuration && characterMotor && characterMotor.isGrounded)
            {
                StopMomentum();
                Impact();
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Nothing can interrupt the slam during the hop; after that, priority skills can.
            return fixedAge < HopDuration ? InterruptPriority.Death : InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Sends what the authority chose at entry so other peers, the server included, use the
        /// same shockwave direction and steering.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(horizontalVelocity);
            writer.Write(shockwaveDirection);
            writer.Write(hasLandingTarget);
            writer.Write(landingTarget);
            writer.Write(steeringSpeedLimit);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            horizontalVelocity = reader.ReadVector3();
            shockwaveDirection = reader.ReadVector3();
            hasLandingTarget = reader.ReadBoolean();
            landingTarget = reader.ReadVector3();
            steeringSpeedLimit = reader.ReadSingle();
        }
    }

    /// <summary>
    /// Short landing lock: velocity is cleared on every step for 0.1 s, and nothing can interrupt
    /// it.
    /// </summary>
    public class ShieldSlamRecovery : BaseSkillState
    {
        private void StopMomentum()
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
            PlayAnimation("FullBody, Override", "SpartanSlamLand", "Roll.playbackRate", 0.1f, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StopMomentum();
            if (isAuthority && fixedAge >= 0.1f)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlayAnimation("FullBody, Override", "BufferEmpty");
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
