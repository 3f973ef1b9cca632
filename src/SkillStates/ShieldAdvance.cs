/*
 * On the authority, aiming steeply down (aim direction y below −0.5, more than 30° below
 * horizontal) enters the slam; any other aim enters the charge.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ShieldAdvance : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (!isAuthority) return;
            bool downward = GetAimRay().direction.y < -0.5f;
            outer.SetNextState(downward ? new ShieldSlam() : new ShieldCharge());
        }
    }
}
