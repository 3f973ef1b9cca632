/*
 * Runs a shield charge: a 0.15-second brace in place, then a 0.55-second dash along the aim's
 * horizontal direction at three times move speed. The authority drives movement, and direction and
 * speed are serialized so the server hits with the same values. While dashing, the server hits
 * each enemy in a short half-sphere ahead once and throws it sideways out of the path. A
 * collision-pass component and a visual start with the dash and are ended in OnExit.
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
    public class ShieldCharge : BaseSkillState
    {
        const float BraceDuration = 0.15f, DashDuration = 0.55f;
        bool startedDash;
        Vector3 direction;
        float speed;
        /// <summary>
        /// Holds each enemy already hit, so none is hit twice in one charge.
        /// </summary>
        readonly HashSet<HealthComponent> hitEnemies = new HashSet<HealthComponent>();
        ChargeCollisionPass collisionPass;
        ShieldAttackVisual attackVisual;
        SpartanChargeAnimation chargeAnimation;

        public override void OnEnter()
        {
            base.OnEnter();
            collisionPass = GetComponent<ChargeCollisionPass>();
            // Computed on every copy. Example: move speed 7 gives a dash speed of 21.
            speed = Mathf.Max(0f, moveSpeedStat) * 3f;
            if (isAuthority)
            {
                direction = Vector3.ProjectOnPlane(GetAimRay().direction, Vector3.up).normalized;
                // Falls back to the character's facing when aiming nearly straight up or down.
                if (direction.sqrMagnitude < 0.01f) direction = characterDirection.forward;
                ApplyVelocity(false);
            }
            StartAimMode(1.2f);
            chargeAnimation = SpartanChargeAnimation.Begin(GetModelAnimator());
            if (chargeAnimation != null)
            {
                PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", BraceDuration, 0f);
            }
        }

        void ApplyVelocity(bool dashing)
        {
            Vector3 velocity = dashing ? direction * speed : Vector3.zero;
            // On the ground, vertical speed is kept. In the air, downward speed is removed, so the
            // charge holds height or rises but never falls.
            velocity.y = characterMotor.isGrounded ? characterMotor.velocity.y
                : Mathf.Max(0f, characterMotor.velocity.y);
            characterMotor.velocity = velocity;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.rootMotion = Vector3.zero;
            characterDirection.forward = direction;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            bool dashing = fixedAge >= BraceDuration;
            // Runs once, on the first tick past the brace.
            if (dashing && !startedDash)
            {
                startedDash = true;
                if (collisionPass) collisionPass.BeginCharge();
                if (direction.sqrMagnitude > 0.01f)
                    attackVisual = ShieldAttackVisual.CreateCharge(characterBody, direction);
                if (chargeAnimation != null) chargeAnimation.SetDash(true);
                PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", DashDuration);
                Util.PlaySound("HenryRoll", gameObject);
            }
            if (isAuthority) ApplyVelocity(dashing);
            if (dashing && NetworkServer.active && direction.sqrMagnitude > 0.01f) HitEnemies();
            if (isAuthority && fixedAge >= BraceDuration + DashDuration) outer.SetNextStateToMain();
        }

        void HitEnemies()
        {
            // Searches 3.75 units ahead within 90° of the charge direction (the half-space in
            // front), needs line of sight and returns each entity once.
            var search = new BullseyeSearch { searchOrigin = characterBody.corePosition, searchDirection = direction, maxDistanceFilter = 3.75f, maxAngleFilter = 90f, teamMaskFilter = TeamMask.GetUnprotectedTeams(GetTeam()), filterByLoS = true, filterByDistinctEntity = true };
            search.RefreshCandidates();
            foreach (HurtBox target in search.GetResults())
            {
                HealthComponent health = target.healthComponent;
                if (!health || !health.alive || health == healthComponent || !hitEnemies.Add(health)) continue;

                Vector3 away = Vector3.ProjectOnPlane(target.transform.position - characterBody.corePosition, Vector3.up);
                // The sideways part of the offset, with the component along the charge removed. An
                // enemy dead ahead is sent to the charge's right, given by up × direction.
                Vector3 side = away - direction * Vector3.Dot(away, direction);
                if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(Vector3.up, direction);
                // Launch is mostly sideways with some forward push: side + 0.6 × direction,
                // normalized.
                Vector3 launch = (side.normalized + direction * 0.6f).normalized;
                Rigidbody body = health.GetComponent<Rigidbody>(); CharacterMotor motor = health.GetComponent<CharacterMotor>();
                float mass = motor ? motor.mass : body ? body.mass : 100f;
                Vector3 force = Vector3.ClampMagnitude((launch * 18f + Vector3.up * 8f) * Mathf.Max(1f, mass), 32000f);
                // The damage coefficient grows with speed above 21: speed 21 gives 4, speed 42
                // gives 6, and 84 or more reaches the cap of 10.
                DamageInfo info = new DamageInfo { attacker = gameObject, inflictor = gameObject, damage = damageStat * Mathf.Clamp(4f + 2f * Mathf.Max(0f, speed / 21f - 1f), 4f, 10f), damageType = DamageTypeCombo.GenericUtility, procCoefficient = 1f, crit = RollCrit(), position = target.transform.position, force = force };
                health.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, health.gameObject);
                GlobalEventManager.instance.OnHitAll(info, health.gameObject);
            }
        }

        public override void OnExit()
        {
            if (chargeAnimation != null)
            {
                // Clears the full-body override before the animation helper is disposed.
                PlayAnimation("FullBody, Override", "BufferEmpty");
                chargeAnimation.Dispose();
                chargeAnimation = null;
            }
            if (attackVisual) Destroy(attackVisual.gameObject);
            if (collisionPass) collisionPass.EndCharge();
            base.OnExit();
        }

        /// <summary>
        /// For the first 0.27 seconds only death can interrupt; after that a priority skill can.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
            => fixedAge >= BraceDuration + 0.12f ? InterruptPriority.PrioritySkill : InterruptPriority.Death;

        /// <summary>
        /// Direction and speed are written and read in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer) { base.OnSerialize(writer); writer.Write(direction); writer.Write(speed); }
        public override void OnDeserialize(NetworkReader reader) { base.OnDeserialize(reader); direction = reader.ReadVector3(); speed = reader.ReadSingle(); }
    }
}
