// Stand-in for the game (RoR2): the character motor (velocity, gravity, walking, jumping, collision, grounding, fall damage) and facing.
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterMotor : BaseCharacterController
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public Vector3 rootMotion;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public int jumpCount;
        public float lastGroundedTime = float.NegativeInfinity;

        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 100f;
        public bool isGrounded { get; private set; }
        public Rigidbody[] ignoredRigidbodies { get; set; }

        // Layers a character hull collides with: world geometry, other bodies, hull-only walls.
        public static int collisionMask => (1 << LayerIndex.world.intVal) | (1 << LayerIndex.body.intVal) | (1 << LayerIndex.collideWithCharacterHullOnly.intVal);

        CharacterBody _body;

        public CharacterBody body
        {
            get
            {
                if (!_body) _body = GetComponent<CharacterBody>();
                return _body;
            }
        }

        public CapsuleCollider capsuleCollider
        {
            get
            {
                KinematicCharacterMotor motor = Motor;
                if (motor && motor.Capsule) return motor.Capsule;
                return GetComponent<CapsuleCollider>();
            }
        }

        public Vector3 footPosition => FootAt(transform.position);

        protected virtual void Awake()
        {
            KinematicCharacterMotor motor = GetComponent<KinematicCharacterMotor>();
            if (!motor) motor = gameObject.AddComponent<KinematicCharacterMotor>();
            if (!motor.Capsule) motor.Capsule = GetComponent<CapsuleCollider>();
            SetupCharacterMotor(motor);
        }

        public bool IsColliderValidForCollisions(Collider coll)
        {
            return On.RoR2.CharacterMotor.Call_IsColliderValidForCollisions(this, coll, (self, c) => self.IsColliderValidOriginal(c));
        }

        bool IsColliderValidOriginal(Collider coll)
        {
            if (!coll || !coll.enabled || coll.isTrigger) return false;
            CapsuleCollider capsule = capsuleCollider;
            if (coll == capsule || coll.transform.IsChildOf(transform)) return false;
            Rigidbody attached = coll.attachedRigidbody;
            if (attached && ignoredRigidbodies != null)
            {
                foreach (Rigidbody ignored in ignoredRigidbodies)
                    if (ignored == attached) return false;
            }
            return !(capsule && Physics.GetIgnoreCollision(capsule, coll));
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            // alwaysApply is never read in this stub, so a grounded body takes the full vertical
            // part of any force. In RoR2, a weak upward push (under 6 units of velocity change) on
            // a grounded body has its vertical part dropped unless alwaysApply is true.
            if (mass <= 0f) return;
            Vector3 change = force / mass;
            if (change.y > 0f && Motor) Motor.ForceUnground(0.1f);
            velocity += change;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        // Stand-in: the jump GenericCharacterMain performs on a fresh jump press.
        public void Jump()
        {
            // This jump has no limit: jumpCount rises on every call and is never checked against
            // the body's maxJumpCount. In RoR2, GenericCharacterMain only jumps while jumpCount is
            // below maxJumpCount.
            CharacterBody characterBody = body;
            velocity.y = characterBody ? characterBody.jumpPower : 15f;
            if (Motor) Motor.ForceUnground(0.1f);
            jumpCount++;
        }

        Vector3 FootAt(Vector3 position)
        {
            CapsuleCollider capsule = capsuleCollider;
            if (!capsule) return position;
            Vector3 center = capsule.transform.TransformPoint(capsule.center) + (position - transform.position);
            return center + Vector3.down * (capsule.height * 0.5f * Mathf.Abs(capsule.transform.lossyScale.y));
        }

        /// <summary>
        /// This stub moves the body itself: it integrates velocity, steps the capsule and pushes it
        /// out of overlaps with OverlapCapsule and ComputePenetration. RoR2's real CharacterMotor
        /// leaves the sweeps and grounding to the KinematicCharacterMotor and only feeds it
        /// velocity through the BaseCharacterController callbacks, so collision and grounding
        /// results here can differ from the game's.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            KinematicCharacterMotor motor = Motor;
            bool forcedUnground = motor && motor.mustUngroundTimer > 0f;
            if (motor && motor.mustUngroundTimer > 0f) motor.mustUngroundTimer -= dt;
            CharacterBody characterBody = body;
            if (characterBody && characterBody.healthComponent && !characterBody.healthComponent.alive) return;

            // Walking: the horizontal velocity turns toward moveDirection at move speed.
            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 target = new Vector3(moveDirection.x, 0f, moveDirection.z);
            if (target.sqrMagnitude > 1f) target.Normalize();
            target *= characterBody ? characterBody.moveSpeed : 7f;
            float accel = characterBody ? characterBody.acceleration : 80f;
            if (!isGrounded) accel *= disableAirControlUntilCollision ? 0f : airControl;
            if (isGrounded || moveDirection.sqrMagnitude > 1e-4f)
            {
                horizontal = Vector3.MoveTowards(horizontal, target, accel * dt);
                velocity.x = horizontal.x;
                velocity.z = horizontal.z;
            }
            if (!isGrounded || forcedUnground) velocity += Physics.gravity * gravityScale * dt;
            else velocity.y = 0f;

            // Move in small steps, pushed out of every solid collider the hull may collide with.
            Vector3 position = transform.position;
            Vector3 impactVelocity = velocity;
            Vector3 delta = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            CapsuleCollider capsule = capsuleCollider;
            float stepLength = capsule ? Mathf.Max(0.05f, capsule.radius * 0.5f) : 0.25f;
            int steps = Mathf.Clamp(Mathf.CeilToInt(delta.magnitude / stepLength), 1, 64);
            bool groundContact = false;
            bool anyContact = false;
            for (int i = 0; i < steps; i++)
            {
                position += delta / steps;
                Depenetrate(ref position, ref groundContact, ref anyContact);
            }
            if (anyContact) disableAirControlUntilCollision = false;

            // Ground probe: feet on walkable world geometry (snapping down a little when already grounded).
            bool wasGrounded = isGrounded;
            bool grounded = false;
            if (!forcedUnground && velocity.y <= 0.01f)
            {
                Vector3 foot = FootAt(position);
                float probe = wasGrounded ? 0.3f : 0.06f;
                if (Physics.Raycast(foot + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, 0.1f + probe, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    && hit.normal.y >= 0.5f)
                {
                    position.y += hit.point.y - foot.y;
                    grounded = true;
                }
                else if (groundContact)
                {
                    grounded = true;
                }
            }
            if (motor) motor.SetPosition(position);
            else transform.position = position;

            isGrounded = grounded;
            if (grounded)
            {
                if (!wasGrounded) OnLanded(impactVelocity);
                velocity.y = 0f;
                jumpCount = 0;
                lastGroundedTime = Time.fixedTime;
            }
        }

        void Depenetrate(ref Vector3 position, ref bool groundContact, ref bool anyContact)
        {
            CapsuleCollider capsule = capsuleCollider;
            if (!capsule) return;
            Vector3 offset = capsule.transform.position - transform.position;
            Quaternion rotation = capsule.transform.rotation;
            float radius = capsule.radius * Mathf.Max(Mathf.Abs(capsule.transform.lossyScale.x), Mathf.Abs(capsule.transform.lossyScale.z));
            float half = Mathf.Max(0f, capsule.height * 0.5f * Mathf.Abs(capsule.transform.lossyScale.y) - radius);
            for (int iteration = 0; iteration < 4; iteration++)
            {
                Vector3 capsulePosition = position + offset;
                Vector3 center = capsule.transform.TransformPoint(capsule.center) + (position - transform.position);
                Collider[] hits = Physics.OverlapCapsule(center + Vector3.down * half, center + Vector3.up * half, radius, collisionMask, QueryTriggerInteraction.Ignore);
                bool moved = false;
                foreach (Collider hit in hits)
                {
                    if (!IsColliderValidForCollisions(hit)) continue;
                    if (!Physics.ComputePenetration(capsule, capsulePosition, rotation, hit, hit.transform.position, hit.transform.rotation, out Vector3 direction, out float distance))
                        continue;
                    position += direction * (distance + 0.001f);
                    capsulePosition = position + offset;
                    moved = true;
                    anyContact = true;
                    if (direction.y > 0.7f) groundContact = true;
                    float into = Vector3.Dot(velocity, direction);
                    if (into < 0f) velocity -= direction * into;
                }
                if (!moved) break;
            }
        }

        // Fall damage on a hard landing, unless the body ignores fall damage.
        void OnLanded(Vector3 impactVelocity)
        {
            CharacterBody characterBody = body;
            if (!characterBody || (characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            HealthComponent health = characterBody.healthComponent;
            if (!health) return;
            float excess = Mathf.Max(0f, -impactVelocity.y - (characterBody.jumpPower + 20f));
            if (excess <= 0f) return;
            health.TakeDamage(new DamageInfo
            {
                damage = Mathf.Min(1f, excess / 60f) * health.fullCombinedHealth,
                position = footPosition,
                damageType = DamageType.NonLethal | DamageType.FallDamage | DamageType.BypassArmor,
                procCoefficient = 0f
            });
        }
    }

    public partial class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Vector3 moveVector;
        public float turnSpeed = 720f;
        float yaw;
        bool yawSet;

        public Vector3 forward
        {
            get
            {
                if (!yawSet) return Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
                return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            }
            set
            {
                Vector3 flat = Vector3.ProjectOnPlane(value, Vector3.up);
                if (flat.sqrMagnitude < 1e-6f) return;
                yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                yawSet = true;
                if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
        }

        protected virtual void FixedUpdate()
        {
            Vector3 flat = Vector3.ProjectOnPlane(moveVector, Vector3.up);
            if (flat.sqrMagnitude < 1e-4f) return;
            float desired = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
            float current = yawSet ? yaw : Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            forward = Quaternion.Euler(0f, Mathf.MoveTowardsAngle(current, desired, turnSpeed * Time.fixedDeltaTime), 0f) * Vector3.forward;
        }
    }
}
