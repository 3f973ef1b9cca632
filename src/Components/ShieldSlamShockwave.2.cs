/*
 * Runs a server-side ground shockwave that moves in a straight horizontal line from its origin at
 * Speed up to Range, damaging each hostile body once as its front passes. Begin must be called
 * first to set origin, direction, damage, team and crit, and spawns the one wave effect when it
 * exists; without it, FixedUpdate spawns a small impact effect every 2 units. Each FixedUpdate
 * advances the front, snaps it to ground and tests a sphere there, removing the component at
 * Range; on clients the component removes itself at once.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.Components {
    public class ShieldSlamShockwave : MonoBehaviour {
        internal const float Range = 12f, Speed = 32f, HalfWidth = 4.6875f;
        readonly HashSet<HealthComponent> hitEnemies = new HashSet<HealthComponent>();
        Vector3 origin, direction;
        float damage;
        TeamIndex team;
        bool crit;
        float age;
        int visualStep = -1;
        public void Begin(Vector3 start, Vector3 forward, float baseDamage, TeamIndex ownerTeam, bool critical) {
            origin = start;
            direction = Vector3.ProjectOnPlane(forward, Vector3.up).normalized;
            // A near-vertical forward projects to almost zero, so the object's own forward is used
            // instead.
            if (direction.sqrMagnitude < .01f) direction = transform.forward;
            damage = baseDamage; team = ownerTeam; crit = critical;
            if (NetworkServer.active && SpartanAssets.slamWaveEffect) {
                EffectManager.SpawnEffect(SpartanAssets.slamWaveEffect, new EffectData { origin = origin, rotation = Quaternion.LookRotation(direction, Vector3.up), genericFloat = Range }, true);
            }
        }

        void FixedUpdate() {
            if (!NetworkServer.active) {
                Destroy(this);
                return;
            }
            // previous is read before age advances, so each tick covers the slab between the old
            // and new front; at 32 units a second the 12-unit wave lasts 0.375 seconds.
            var previous = Mathf.Min(Range, age * Speed);
            age += Time.fixedDeltaTime;
            var distance = Mathf.Min(Range, age * Speed);
            var frontOrigin = origin + direction * distance + Vector3.up;
            // The front sits 1 unit above ground found from 3 above to 4 below it, else 1 unit
            // above the flat path.
            if (Physics.Raycast(frontOrigin + Vector3.up * 3f, Vector3.down, out var ground, 7f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) frontOrigin.y = ground.point.y + 1f;
            foreach (var collider in Physics.OverlapSphere(frontOrigin, HalfWidth, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide)) {
                var hurtBox = collider.GetComponent<HurtBox>();
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive || hurtBox.healthComponent.gameObject == gameObject
                    || hitEnemies.Contains(hurtBox.healthComponent) || !hurtBox.healthComponent.body || !hurtBox.healthComponent.body.teamComponent
                    || !TeamMask.GetUnprotectedTeams(team).HasTeam(hurtBox.healthComponent.body.teamComponent.teamIndex)) continue;
                var point = collider.ClosestPoint(frontOrigin);
                var offset = point - origin;
                var forwardDistance = Vector3.Dot(offset, direction);
                var lateral = Vector3.ProjectOnPlane(offset, Vector3.up) - direction * forwardDistance;
                // A hit must lie ahead within Range, within HalfWidth sideways and 3 units
                // vertically, within 0.75 of the slab just swept, with no world geometry between;
                // a tick from 4 to 4.64 accepts 3.25 to 5.39.
                if (forwardDistance < 0f || forwardDistance > Range || lateral.magnitude > HalfWidth || Mathf.Abs(point.y - frontOrigin.y) > 3f
                    || forwardDistance > distance + .75f || forwardDistance < previous - .75f || Physics.Linecast(frontOrigin, point, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                hitEnemies.Add(hurtBox.healthComponent);
                var motor = hurtBox.healthComponent.GetComponent<CharacterMotor>();
                var body = hurtBox.healthComponent.GetComponent<Rigidbody>();
                var mass = (motor ? motor.mass : body ? body.mass : 100f);
                // Force scales with mass (CharacterMotor, else Rigidbody, else 100, at least 1)
                // and is capped at 24000: the base vector is about 13.9 long, so mass 100 gives
                // about 1389.
                var info = new DamageInfo { attacker = gameObject, inflictor = gameObject, damage = damage, damageType = DamageTypeCombo.GenericUtility | DamageType.Stun1s, crit = crit, procCoefficient = .5f, position = point, force = Vector3.ClampMagnitude((direction * Range + Vector3.up * 7f) * Mathf.Max(1f, mass), 24000f) };
                hurtBox.healthComponent.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, hurtBox.healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(info, hurtBox.healthComponent.gameObject);
            }
            var step = Mathf.FloorToInt(distance / 2f);
            if (!SpartanAssets.slamWaveEffect && step != visualStep && SpartanAssets.clearImpactEffect) {
                visualStep = step;
                EffectManager.SpawnEffect(SpartanAssets.clearImpactEffect, new EffectData { origin = frontOrigin - Vector3.up ,scale=.15f}, true);
            }
            if (distance >= Range) Destroy(this);
        }
    }
}
