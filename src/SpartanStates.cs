/*
 * Registers every entity state the Spartan's skills can enter with the mod's content list, in one
 * call made during character setup. Skill definitions name some of these types as activation
 * states, and states such as the leap hand control to others, such as the aiming state, so every
 * state type reached at runtime has to be listed here.
 */
using SpartanMod.Modules;
using EntityStates;
using SpartanMod.Survivors.Spartan.SkillStates;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanStates
    {
        public static void Init()
        {
            Modules.Content.AddEntityState(typeof(SlashCombo));
            Modules.Content.AddEntityState(typeof(SpearThrow));
            Modules.Content.AddEntityState(typeof(ShieldBash));
            Modules.Content.AddEntityState(typeof(ShieldAdvance));
            Modules.Content.AddEntityState(typeof(ShieldCharge));
            Modules.Content.AddEntityState(typeof(ShieldSlam));
            Modules.Content.AddEntityState(typeof(ShieldSlamRecovery));
            Modules.Content.AddEntityState(typeof(ForSparta));
            Modules.Content.AddEntityState(typeof(ForSpartaAim));
            Modules.Content.AddEntityState(typeof(ForSpartaDive));
            Modules.Content.AddEntityState(typeof(ForSpartaRecovery));
            Modules.Content.AddEntityState(typeof(ForSpartaConfirm));
            Modules.Content.AddEntityState(typeof(Shoot));
            Modules.Content.AddEntityState(typeof(Roll));
            Modules.Content.AddEntityState(typeof(ThrowBomb));
        }
    }
}
