/*
 * Holds the character still for a quarter second after the dive lands while the landing animation
 * plays, then the authority returns to main.
 */
using EntityStates;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ForSpartaRecovery : BaseSkillState
    {
        /// <summary>
        /// Called on entry and on every tick, so no leftover dive velocity or root motion moves the
        /// body during recovery.
        /// </summary>
        private void StopMomentum()
        {
            if (!characterMotor)
            {
                return;
            }
            characterMotor.velocity = UnityEngine.Vector3.zero;
            characterMotor.moveDirection = UnityEngine.Vector3.zero;
            characterMotor.rootMotion = UnityEngine.Vector3.zero;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            StopMomentum();
            PlayAnimation("FullBody, Override", "SpartanSlamLand", "Roll.playbackRate", 0.25f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StopMomentum();
            if (isAuthority && fixedAge >= 0.25f)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            PlayAnimation("FullBody, Override", "BufferEmpty");
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only an interrupt at Death priority can cut this state short.
            return InterruptPriority.Death;
        }
    }
}
