/*
 * Lets the character pass through enemy bodies while charging by adding their rigidbodies to the
 * CharacterMotor's ignore list, then releases each once the character no longer overlaps it.
 * BeginCharge and every FixedUpdate during a charge rescan all bodies on teams hostile to this
 * one; ownedIgnores records which entries this component added, so ignores put there by other code
 * are never removed here. After EndCharge an owned rigidbody stays ignored until StillOverlapping
 * finds no penetration or it is destroyed, and OnDestroy strips whatever remains.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components {
    public class ChargeCollisionPass : MonoBehaviour {
        readonly HashSet<Rigidbody> ownedIgnores = new HashSet<Rigidbody>();
        CharacterMotor motor;
        CharacterBody body;
        bool charging;

        void Awake() {
            motor = GetComponent<CharacterMotor>();
            body = GetComponent<CharacterBody>();
        }
        public void BeginCharge() { charging = true; RefreshEnemies(); }
        public void EndCharge() => charging = false;

        void RefreshEnemies() {
            if (!motor || !body || !body.teamComponent) return;
            var enemyTeams = TeamMask.GetUnprotectedTeams(body.teamComponent.teamIndex);
            var ignored = new List<Rigidbody>(motor.ignoredRigidbodies ?? new Rigidbody[0]);
            foreach (var enemy in CharacterBody.readOnlyInstancesList) {
                if (!enemy || enemy == body || !enemy.teamComponent || !enemyTeams.HasTeam(enemy.teamComponent.teamIndex)) continue;
                foreach (var rigidbody in enemy.GetComponentsInChildren<Rigidbody>()) {
                    // Rigidbodies already on the motor's list are skipped, so they are never
                    // claimed in ownedIgnores.
                    if (!rigidbody || ignored.Contains(rigidbody)) continue;
                    ignored.Add(rigidbody);
                    ownedIgnores.Add(rigidbody);
                }
            }
            motor.ignoredRigidbodies = ignored.ToArray();
        }

        bool StillOverlapping(Rigidbody enemy) {
            var capsule = motor.capsuleCollider;
            if (!capsule || !enemy) return false;
            foreach (var collider in enemy.GetComponentsInChildren<Collider>()) {
                // Only enabled, solid colliders attached directly to this rigidbody count;
                // Physics.ComputePenetration tests the motor's capsule against each at their
                // current poses.
                if (collider && collider.enabled && !collider.isTrigger && collider.attachedRigidbody == enemy
                    && Physics.ComputePenetration(capsule, capsule.transform.position, capsule.transform.rotation,
                        collider, collider.transform.position, collider.transform.rotation, out _, out _)) {
                    return true;
                }
            }
            return false;
        }

        void FixedUpdate() {
            if (!motor) return;
            if (charging) { RefreshEnemies(); return; }
            var completed = new List<Rigidbody>();
            foreach (var enemy in ownedIgnores) {
                // A destroyed rigidbody is released as well as one the capsule has cleared.
                if (!enemy || !StillOverlapping(enemy)) completed.Add(enemy);
            }
            if (completed.Count == 0) return;
            var ignored = new List<Rigidbody>(motor.ignoredRigidbodies ?? new Rigidbody[0]);
            foreach (var enemy in completed) { ignored.Remove(enemy); ownedIgnores.Remove(enemy); }
            motor.ignoredRigidbodies = ignored.ToArray();
        }

        void OnDestroy() {
            if (!motor) return;
            var ignored = new List<Rigidbody>(motor.ignoredRigidbodies ?? new Rigidbody[0]);
            foreach (var enemy in ownedIgnores) ignored.Remove(enemy);
            motor.ignoredRigidbodies = ignored.ToArray();
        }
    }
}
