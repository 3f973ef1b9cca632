/*
 * Records the highest core height reached since the body last stood on ground. It can also set
 * IgnoreFallDamage until the body has stayed grounded for 0.3 seconds in a row. ProtectLanding can
 * be called repeatedly: only the first call of a protection period checks whether the flag was
 * already set. Clearing removes the flag only if this component added it. Destroying the component
 * while it protects also clears the flag.
 */
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Tracks the highest point reached while airborne and, on request,
    /// ignores fall damage until the body has stayed grounded briefly.
    /// </summary>
    public class SpartanFallTracker : MonoBehaviour
    {
        private CharacterBody body;
        private CharacterMotor motor;
        private bool protecting;
        /// <summary>
        /// True when this component set the flag and so must remove it.
        /// </summary>
        private bool ownedFlag;
        private float groundedTime;
        /// <summary>
        /// Reset to the current height on every grounded step, so while airborne it holds the
        /// maximum since leaving the ground.
        /// </summary>
        public float airPeak { get; private set; }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
        }

        public void ProtectLanding()
        {
            if (!protecting)
            {
                // A repeat call during protection keeps the first answer; otherwise the flag this
                // component set would look like it was already there.
                ownedFlag = (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) ==
                            CharacterBody.BodyFlags.None;
            }
            protecting = true;
            // Restarts the 0.3 second wait on every call.
            groundedTime = 0f;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
        }

        private void FixedUpdate()
        {
            if (!body || !motor)
            {
                return;
            }
            if (motor.isGrounded)
            {
                airPeak = body.corePosition.y;
            }
            else
            {
                airPeak = Mathf.Max(airPeak, body.corePosition.y);
            }
            if (!protecting)
            {
                return;
            }
            // Any airborne step resets the count. Example: with a 0.02 second fixed step it takes
            // 15 grounded steps in a row.
            groundedTime = motor.isGrounded ? groundedTime + Time.fixedDeltaTime : 0f;
            if (groundedTime >= 0.3f)
            {
                ClearProtection();
            }
        }

        private void ClearProtection()
        {
            // Preserve a flag already owned by stats or Passive states.
            if (body && ownedFlag)
            {
                body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            }
            protecting = false;
            ownedFlag = false;
        }

        private void OnDestroy()
        {
            if (protecting)
            {
                ClearProtection();
            }
        }
    }
}
