/*
 * Rolls a short distance along the move input (or facing), gaining the armor buff, and so 300
 * armor, for the length of the roll. The roll starts at three times move speed and slows to move
 * speed by its end.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class Roll : BaseSkillState
    {
        public static float duration = 0.5f;
        public static float initialSpeedCoefficient = 3f;
        public static float finalSpeedCoefficient = 1f;

        private Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                direction = inputBank && inputBank.moveVector != Vector3.zero ? inputBank.moveVector : characterDirection.forward;
                direction.y = 0f;
                direction.Normalize();
            }
            if (NetworkServer.active)
            {
                characterBody.AddBuff(SpartanBuffs.armorBuff);
            }
            PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && characterMotor)
            {
                float speed = moveSpeedStat * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, fixedAge / duration);
                characterMotor.rootMotion += direction * speed * Time.fixedDeltaTime;
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (NetworkServer.active)
            {
                characterBody.RemoveBuff(SpartanBuffs.armorBuff);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
