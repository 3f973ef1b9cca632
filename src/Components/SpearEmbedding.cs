/*
 * Freezes a thrown spear once its stick-on-impact component reports it stuck, and later removes it
 * on the server. On the first stuck frame it stops projectile movement, makes the rigidbody
 * kinematic and disables every collider, so the spear stays put without hitting anything.
 */
using RoR2;
using RoR2.Navigation;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.Components {
public class SpearEmbedding : MonoBehaviour {
    ProjectileStickOnImpact attachment;
    ProjectileSimple movement;
    bool embedded;
    float embeddedAge;
    void Awake() { attachment = GetComponent<ProjectileStickOnImpact>(); movement = GetComponent<ProjectileSimple>(); }
    void FixedUpdate() {
        if (!embedded && attachment.stuck) {
            embedded = true;
            movement.enabled = false;
            var body = GetComponent<Rigidbody>();
            if (!body.isKinematic) { body.velocity = Vector3.zero; body.angularVelocity = Vector3.zero; }
            body.detectCollisions = false;
            body.collisionDetectionMode = CollisionDetectionMode.Discrete;
            body.isKinematic = true;
            foreach (var collider in GetComponentsInChildren<Collider>())
                collider.enabled = false;
        }
        if (!embedded || !NetworkServer.active) return;
        embeddedAge += Time.fixedDeltaTime;
        // Destroyed 8 s after embedding, on coming loose, or when its body dies; with no stuckBody
        // only the first two apply.
        if (embeddedAge >= 8f || !attachment.stuck || attachment.stuckBody && !attachment.stuckBody.healthComponent.alive)
            NetworkServer.Destroy(gameObject);
    }
}
}
