/*
 * Opening state of the For Sparta! leap. If a SpartanFallTracker is present it calls
 * ProtectLanding, then on the authority it ungrounds the motor and drives the body upward at 32
 * units per second. After 0.45 seconds it hands control to ForSpartaAim. Only death can interrupt
 * it.
 */
using UnityEngine;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using SpartanMod.Survivors.Spartan.Components;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ForSparta : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            SpartanFallTracker tracker = GetComponent<SpartanFallTracker>();
            if (tracker) tracker.ProtectLanding();
            if (isAuthority) { var motor = characterMotor.Motor; motor.ForceUnground(0.6f); characterMotor.velocity = Vector3.up * 32f; }
            PlayAnimation("FullBody, Override", "SpartanLaunch", "Roll.playbackRate", 0.45f, 0f);
            Util.PlaySound("HenryRoll", gameObject);
        }
        /// <summary>
        /// Velocity is set again on every authority tick until 0.45 s, so at fixedAge 0.3 the body
        /// still moves exactly 32 up, whatever gravity did since the last tick.
        /// </summary>
        public override void FixedUpdate() { base.FixedUpdate(); if (!isAuthority) return; if (fixedAge >= 0.45f) outer.SetNextState(new ForSpartaAim()); else characterMotor.velocity = Vector3.up * 32f; }
        public override void OnExit() { PlayAnimation("FullBody, Override", "BufferEmpty"); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
