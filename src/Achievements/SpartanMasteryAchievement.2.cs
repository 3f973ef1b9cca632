/*
 * Registers a mastery achievement for the Spartan body. The body name is read from the survivor's
 * singleton instance, and the base mastery class runs the unlock check against the stated
 * difficulty coefficient.
 */
using RoR2;
using SpartanMod.Modules;
using SpartanMod.Modules.Characters;

namespace SpartanMod.Survivors.Spartan.Achievements
{
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class SpartanMasteryAchievement : Modules.Achievements.BaseMasteryAchievement
    {
        public const string identifier = "INSANITY_SPARTAN_masteryAchievement";
        public const string unlockableIdentifier = "INSANITY_SPARTAN_masteryUnlockable";

        public override string RequiredCharacterBody => CharacterBase<SpartanSurvivor>.instance.bodyName;
        public override float RequiredDifficultyCoefficient => 3f;
    }
}
