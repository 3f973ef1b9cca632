/*
 * Declares a mastery achievement, registered with its unlockable identifier, that requires the
 * Spartan body's name and a difficulty coefficient of 3.
 */
using RoR2;
using SpartanMod.Modules.Achievements;

namespace SpartanMod.Survivors.Spartan.Achievements {
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class SpartanMasteryAchievement : BaseMasteryAchievement {
        public const string identifier = "INSANITY_SPARTAN_masteryAchievement";
        public const string unlockableIdentifier = "INSANITY_SPARTAN_masteryUnlockable";
        public override string RequiredCharacterBody => SpartanSurvivor.instance.bodyName;
        public override float RequiredDifficultyCoefficient => 3;
    }
}
