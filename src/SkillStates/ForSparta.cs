/*
 * Starts For Sparta! with a short leap that cannot be interrupted. It turns on landing protection,
 * launches the body straight up and, after 0.45 seconds, passes control to ForSpartaAim, where the
 * landing target is chosen.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ForSparta : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            var fallTracker = GetComponent<Components.SpartanFallTracker>();
            if (fallTracker) fallTracker.ProtectLanding();
            if (isAuthority)
            {
                // The body is forced off the ground for 0.6 seconds so that the upward velocity
                // takes effect instead of being held at ground level.
                characterMotor.Motor.ForceUnground(0.6f);
                characterMotor.velocity = Vector3.up * 32f;
            }
            PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", 0.45f);
            Util.PlaySound("HenryRoll", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority drives the motor and makes the state change.
            if (!isAuthority) return;
            // The velocity is reset to 32 upward on every tick before this point, so the body
            // rises about 32 × 0.45 = 14.4 units before aiming begins.
            if (fixedAge >= 0.45f)
                outer.SetNextState(new ForSpartaAim());
            else
                characterMotor.velocity = Vector3.up * 32f;
        }

        /// <summary>
        /// Death priority means only a death-level interrupt can end the leap.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
