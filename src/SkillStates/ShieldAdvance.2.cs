/*
 * Picks one of two shield moves from the aim at the moment the skill starts and switches to it at
 * once.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    // A downward aim starts the Shield Slam; every other aim starts the
    // horizontal Shield Charge.
    public class ShieldAdvance : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (!isAuthority)
            {
                return;
            }

            // A y below −0.5 means aiming more than 30 degrees below horizontal.
            bool downward = GetAimRay().direction.y < -0.5f;
            outer.SetNextState(downward ? new ShieldSlam() : (EntityState)new ShieldCharge());
        }
    }
}
