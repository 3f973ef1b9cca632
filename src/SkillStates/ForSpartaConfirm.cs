/*
 * On the authority, passes straight to the main state on entry, so entering it ends the skill with
 * no other effect.
 */
using EntityStates;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ForSpartaConfirm : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }
    }
}
