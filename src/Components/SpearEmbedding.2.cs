/*
 * Freezes a spear projectile in place once it sticks to something. On the server it then destroys
 * the spear after eight seconds embedded, when it comes unstuck, or when the body it stuck to
 * dies. The embedding step runs on every instance, and the lifetime check runs only on the server.
 */
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    public class SpearEmbedding : MonoBehaviour
    {
        private RoR2.Projectile.ProjectileStickOnImpact attachment;
        private RoR2.Projectile.ProjectileSimple movement;
        private bool embedded;
        private float embeddedAge;

        private void Awake()
        {
            attachment = GetComponent<RoR2.Projectile.ProjectileStickOnImpact>();
            movement = GetComponent<RoR2.Projectile.ProjectileSimple>();
        }

        private void FixedUpdate()
        {
            if (!embedded && attachment.stuck)
            {
                embedded = true;
                movement.enabled = false;

                var body = GetComponent<Rigidbody>();
                // Velocity is cleared only on a non-kinematic body, before the body is made
                // kinematic below.
                if (!body.isKinematic)
                {
                    body.velocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }

                // Turning off collisions on the body and on every child collider keeps the
                // embedded spear from hitting or blocking anything.
                body.detectCollisions = false;
                body.collisionDetectionMode = CollisionDetectionMode.Discrete;
                body.isKinematic = true;

                foreach (var collider in GetComponentsInChildren<Collider>())
                    collider.enabled = false;
            }

            if (!embedded || !UnityEngine.Networking.NetworkServer.active)
                return;

            embeddedAge += Time.fixedDeltaTime;

            // Only a spear stuck to a body can find its host gone; a spear stuck to world geometry
            // leaves hostGone false.
            bool hostGone = attachment.stuck
                && attachment.stuckBody
                && !attachment.stuckBody.healthComponent.alive;

            if (embeddedAge >= 8f || !attachment.stuck || hostGone)
                UnityEngine.Networking.NetworkServer.Destroy(gameObject);
        }
    }
}
