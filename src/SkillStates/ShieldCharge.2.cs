/*
 * Runs the shield charge as one entity state: a 0.15 s brace with no horizontal motion, then a
 * 0.55 s flat drive along the aimed direction at three times move speed. Only the authority steers
 * and moves the body. The server runs the hit search on every dash step and damages each enemy
 * once, throwing it sideways off the charge line. BeginCharge and the charge visual start on the
 * first dashing step. OnExit undoes them, and it also runs when the state is interrupted during
 * the brace.
 */
using EntityStates;
using RoR2;
using SpartanMod.Survivors.Spartan.Components;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    /// <summary>
    /// The shield charge: a brief brace followed by a committed forward
    /// drive that damages enemies and knocks them aside. The velocity
    /// is applied locally on the owner.
    /// </summary>
    public class ShieldCharge : BaseSkillState
    {
        /// <summary>
        /// Time from entry before the drive starts. The whole state lasts BraceDuration +
        /// DashDuration, which is 0.7 s.
        /// </summary>
        private const float BraceDuration = 0.15f;
        private const float DashDuration = 0.55f;

        /// <summary>
        /// Victims already struck in this charge. When Add returns false the victim is skipped, so
        /// each HealthComponent is damaged at most once per state.
        /// </summary>
        private readonly HashSet<HealthComponent> hitEnemies = new HashSet<HealthComponent>();
        private SpartanChargeAnimation chargeAnimation;

        /// <summary>
        /// Set on the first dashing step so the collision pass, visual, animation and sound start
        /// only once.
        /// </summary>
        private bool startedDash;
        private Vector3 direction;
        private float speed;

        private ChargeCollisionPass collisionPass;
        private ShieldAttackVisual attackVisual;

        public override void OnEnter()
        {
            base.OnEnter();
            collisionPass = GetComponent<ChargeCollisionPass>();

            // Flat ground slide: 300% movespeed (3x), horizontal only.
            speed = Mathf.Max(0f, moveSpeedStat) * 3f;

            // Only the authority picks the direction and drives the motor. Other peers get
            // direction and speed through OnDeserialize.
            if (isAuthority)
            {
                direction = Vector3.ProjectOnPlane(GetAimRay().direction, Vector3.up).normalized;
                // Aiming almost straight up or down leaves too little horizontal component to
                // normalize, so the current facing is used.
                if (direction.sqrMagnitude < 0.01f) direction = characterDirection.forward;

                ApplyVelocity(dashing: false);
            }

            StartAimMode(1.2f, false);
            chargeAnimation = SpartanChargeAnimation.Begin(GetModelAnimator());
            if (chargeAnimation != null)
                PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", BraceDuration, 0f);
        }

        private void ApplyVelocity(bool dashing)
        {
            // During the brace the horizontal velocity is zero, so any run-up is cancelled. In the
            // air, a downward speed is reset to zero on every step the authority calls this.
            Vector3 v = dashing ? (direction * speed) : Vector3.zero;
            // Keep gravity, and while airborne do not overwrite upward motion.
            v.y = characterMotor.isGrounded ? characterMotor.velocity.y : Mathf.Max(0f, characterMotor.velocity.y);

            characterMotor.velocity = v;
            // Clearing input movement and root motion leaves the velocity set here as the only
            // thing moving the body, and the facing is locked to the charge line.
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.rootMotion = Vector3.zero;
            characterDirection.forward = direction;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Becomes true on the first fixed step at or after 0.15 s, and stays true until the
            // state ends.
            bool dashing = fixedAge >= BraceDuration;

            if (dashing && !startedDash)
            {
                startedDash = true;
                if (collisionPass) collisionPass.BeginCharge();

                if (direction.sqrMagnitude > 0.01f)
                    attackVisual = ShieldAttackVisual.CreateCharge(characterBody, direction);
                if (chargeAnimation != null) chargeAnimation.SetDash(true);

                PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", DashDuration, 0f);
                Util.PlaySound("HenryRoll", gameObject);
            }

            if (isAuthority)
                ApplyVelocity(dashing);

            // Damage runs on the server only, on every dash step. The direction check skips the
            // search if no usable direction was ever set or received.
            if (dashing && NetworkServer.active && direction.sqrMagnitude > 0.01f)
                HitEnemies();

            // The state ends 0.7 s after entry, but only the authority may switch states.
            if (isAuthority && fixedAge >= BraceDuration + DashDuration)
                outer.SetNextStateToMain();
        }

        private void HitEnemies()
        {
            BullseyeSearch search = new BullseyeSearch
            {
                // Starts in the middle of the body instead of at its feet.
                searchOrigin = characterBody.corePosition,
                // Extends 3.75m forward along the charge direction.
                searchDirection = direction,
                maxDistanceFilter = 3.75f,
                maxAngleFilter = 90f,
                teamMaskFilter = TeamMask.GetUnprotectedTeams(GetTeam()),
                filterByLoS = true,
                filterByDistinctEntity = true
            };
            search.RefreshCandidates();

            foreach (HurtBox hurtBox in search.GetResults())
            {
                HealthComponent victim = hurtBox.healthComponent;
                // Dead or missing victims and the charger itself are skipped. Add is the last
                // check, so a victim is recorded only when it will really be hit.
                if (!victim || !victim.alive || victim == healthComponent || !hitEnemies.Add(victim)) continue;
                Vector3 outward = Vector3.ProjectOnPlane(hurtBox.transform.position - characterBody.corePosition, Vector3.up);
                // Removing the part along the charge line leaves only the sideways offset. An
                // enemy 2 m ahead and 1 m to the left gives side = 1 m left.
                Vector3 side = outward - direction * Vector3.Dot(outward, direction);
                // An enemy dead ahead has no sideways offset. The cross product of up with
                // direction then gives the charger's right, so such enemies go right.
                if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(Vector3.up, direction);
                // Adding 0.6 of the charge direction tilts the push about 31 degrees forward from
                // pure sideways. The result stays a horizontal unit vector.
                Vector3 dir = (side.normalized + direction * 0.6f).normalized;

                // Force proportional to the victim's mass, pushed outward from the
                // path with some lift, and clamped against extreme masses.
                const float impulseMassScale = 18f;
                const float forceClamp = 32000f;
                CharacterMotor enemyMotor = victim.GetComponent<CharacterMotor>();
                Rigidbody enemyBody = victim.GetComponent<Rigidbody>();
                // Mass comes from the CharacterMotor, then from a Rigidbody, and is 100 when there
                // is neither.
                float enemyMass = enemyMotor ? enemyMotor.mass
                                : (enemyBody ? enemyBody.mass : 100f);

                // At speed 21 (move speed 7) the factor is 4. At speed 31.5 it is 4 + 2 × 0.5 = 5.
                // It reaches the cap of 10 at speed 84.
                float approachFactor = Mathf.Clamp(4f + 2f * Mathf.Max(0f, speed / 21f - 1f), 4f, 10f);
                // For mass 100 the force is about 19.7 × 100 = 1970. The 32000 clamp starts to
                // bite at a mass of roughly 1620.
                Vector3 knockVelocity = (dir * impulseMassScale +
                                         Vector3.up * 8f) * Mathf.Max(1f, enemyMass);
                knockVelocity = Vector3.ClampMagnitude(knockVelocity, forceClamp);

                DamageInfo damage = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = damageStat * approachFactor,
                    damageType = DamageTypeCombo.GenericUtility,
                    procCoefficient = 1f,
                    crit = RollCrit(),
                    position = hurtBox.transform.position,
                    force = knockVelocity
                };
                victim.TakeDamage(damage);
                // Damage is applied directly with TakeDamage, so the on-hit and on-any-hit global
                // callbacks are raised here by hand.
                GlobalEventManager.instance.OnHitEnemy(damage, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(damage, victim.gameObject);
            }
        }

        public override void OnExit()
        {
            // The animation override is cleared only when Begin returned a controller, which
            // matches the check in OnEnter.
            if (chargeAnimation != null)
            {
                PlayAnimation("FullBody, Override", "BufferEmpty");
                chargeAnimation.Dispose();
                chargeAnimation = null;
            }
            if (attackVisual) Object.Destroy(attackVisual.gameObject);
            // EndCharge runs even when the state exits during the brace, before BeginCharge was
            // ever called.
            if (collisionPass) collisionPass.EndCharge();
            base.OnExit();
        }

        /// <summary>
        /// The 0.27 s window covers the whole 0.15 s brace and the first 0.12 s of the drive.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Protected from almost everything early on, then open to priority skills.
            return fixedAge < 0.27f ? InterruptPriority.Death : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            // The values are written in the same order OnDeserialize reads them back.
            base.OnSerialize(writer);
            // No-pitch world direction carried to clients for charge VFX.
            writer.Write(direction);
            // Charge speed, used for damage scaling.
            writer.Write(speed);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
            speed = reader.ReadSingle();
        }
    }
}
