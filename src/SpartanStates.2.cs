/*
 * Registers, through the mod's Content helper, the entity state types that the Spartan's skill
 * definitions and state transitions name. SpartanSurvivor.InitializeCharacter calls Init once,
 * before InitializeSkills builds the definitions that point at these states. A state class left
 * out of this list would not be registered with the content module.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using SpartanMod.Modules;
using SpartanMod.Survivors.Spartan;
using SpartanMod.Survivors.Spartan.SkillStates;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(SlashCombo));
            Content.AddEntityState(typeof(SpearThrow));
            Content.AddEntityState(typeof(ShieldBash));
            Content.AddEntityState(typeof(ShieldAdvance));
            Content.AddEntityState(typeof(ShieldCharge));
            Content.AddEntityState(typeof(ShieldSlam));
            Content.AddEntityState(typeof(ShieldSlamRecovery));
            // ForSparta hands off to ForSpartaAim. ForSpartaConfirm is the activation state of
            // spartaConfirmSkillDef, which SpartanSurvivor builds with the primaries.
            Content.AddEntityState(typeof(ForSparta));
            Content.AddEntityState(typeof(ForSpartaAim));
            Content.AddEntityState(typeof(ForSpartaDive));
            Content.AddEntityState(typeof(ForSpartaRecovery));
            Content.AddEntityState(typeof(ForSpartaConfirm));
            Content.AddEntityState(typeof(Shoot));
            Content.AddEntityState(typeof(Roll));
            Content.AddEntityState(typeof(ThrowBomb));
        }
    }
}
