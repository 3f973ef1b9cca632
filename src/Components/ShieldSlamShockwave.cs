/*
 * Runs a forward ground wave on the server only. Begin must be called after the component is
 * added, to set the path, the damage and the team. Each fixed step moves the front forward by
 * Speed·dt, up to Range. It snaps the test point to the ground and damages each enemy in reach a
 * single time, tracked in hitEnemies. On clients, or once the front reaches Range, only the
 * component is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace SpartanMod.Survivors.Spartan.Components
{
    public class ShieldSlamShockwave : MonoBehaviour
    {
        /// <summary>
        /// The wave covers 12 units at 32 units per second, which takes .375 s.
        /// </summary>
        internal const float Range = 12f, Speed = 32f, HalfWidth = 4.6875f;
        readonly HashSet<HealthComponent> hitEnemies = new HashSet<HealthComponent>();
        Vector3 origin, direction; float damage; TeamIndex team;
        bool crit; float age; int visualStep = -1;

        public void Begin(Vector3 start, Vector3 forward, float baseDamage, TeamIndex ownerTeam, bool critical)
        {
            // The direction is flattened onto the ground plane. If forward is nearly vertical, the
            // object's own forward is used instead, unflattened.
            origin = start; direction = Vector3.ProjectOnPlane(forward, Vector3.up).normalized;
            if (direction.sqrMagnitude < .01f) direction = transform.forward; damage = baseDamage;
            team = ownerTeam; crit = critical;
            // The wave prefab is spawned once for all clients, and Range is passed in
            // genericFloat.
            if (NetworkServer.active && SpartanAssets.slamWaveEffect)
                EffectManager.SpawnEffect(SpartanAssets.slamWaveEffect, new EffectData
                {
                    origin = origin,
                    rotation = Quaternion.LookRotation(direction, Vector3.up),
                    genericFloat = Range
                }, true);
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active) { Destroy(this); return; }
            // from and to are the front's distance before and after this step. At age .1 with a
            // step of .02, they are 3.2 and 3.84.
            var from = Mathf.Min(Range, age * Speed); age += Time.fixedDeltaTime; var to = Mathf.Min(Range, age * Speed);
            var hitPoint = origin + direction * to + Vector3.up;
            // The ray starts 4 units above the point and reaches 3 units below it. On a hit, the
            // test point sits 1 unit above the ground; otherwise it keeps its original height.
            if (Physics.Raycast(hitPoint + Vector3.up * 3f, Vector3.down, out var ground, 7f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                hitPoint.y = ground.point.y + 1f;
            foreach (var collider in Physics.OverlapSphere(hitPoint, HalfWidth, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                var hurtBox = collider.GetComponent<HurtBox>(); if (!hurtBox || !hurtBox.healthComponent) continue;
                var health = hurtBox.healthComponent;
                // Skips targets that are dead, this object, already hit, without a team, or on a
                // team this one cannot hurt.
                if (!health.alive || health.gameObject == gameObject || hitEnemies.Contains(health) ||
                    !health.body || !health.body.teamComponent || !TeamMask.GetUnprotectedTeams(team).HasTeam(health.body.teamComponent.teamIndex)) continue;
                var closest = collider.ClosestPoint(hitPoint);
                var local = closest - origin;
                var forward = Vector3.Dot(local, direction);
                var lateral = Vector3.ProjectOnPlane(local, Vector3.up) - direction * forward;
                // Keeps only targets whose nearest point lies inside the 12 by 4.6875 strip,
                // within 3 units vertically, and within .75 of the band the front crossed this
                // step, with no world geometry blocking the view.
                if (forward < 0f || forward > Range || lateral.magnitude > HalfWidth || Mathf.Abs(closest.y - hitPoint.y) > 3f || forward > to + .75f || forward < from - .75f ||
                    Physics.Linecast(hitPoint, closest, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                hitEnemies.Add(health);
                var motor = health.GetComponent<CharacterMotor>();
                var body = health.GetComponent<Rigidbody>();
                // Knockback scales with mass, which defaults to 100, so targets of different mass
                // are pushed alike. At mass 100 the force is about 1389; the 24000 cap applies
                // from a mass of about 1728.
                var mass = motor? motor.mass : body? body.mass : 100f;
                var type = DamageTypeCombo.GenericUtility; type.damageType |= DamageType.Stun1s;
                var info = new DamageInfo
                {
                    attacker = gameObject, inflictor = gameObject, damage = damage, damageType = type,
                    crit = crit, procCoefficient = .5f, position = closest,
                    force = Vector3.ClampMagnitude((direction * Range + Vector3.up * 7f) * Mathf.Max(1f, mass), 24000f)
                };
                health.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, health.gameObject);
                GlobalEventManager.instance.OnHitAll(info, health.gameObject);
            }
            // Counts 2-unit segments of travel, so the fallback marker spawns once each time the
            // front enters a new segment.
            var visualAt = Mathf.FloorToInt(to / 2f);
            // Without the wave prefab, mark the advancing front with impact effects instead.
            if (!SpartanAssets.slamWaveEffect && visualAt != visualStep && SpartanAssets.clearImpactEffect)
            { visualStep = visualAt; EffectManager.SpawnEffect(SpartanAssets.clearImpactEffect, new EffectData { origin = hitPoint - Vector3.up, scale = .15f }, true); }
            if (to >= Range) Destroy(this);
        }
    }
}
