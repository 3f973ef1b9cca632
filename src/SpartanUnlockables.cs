/*
 * Holds the Spartan's unlockable definitions as static fields. Init creates only the mastery-skin
 * unlockable, pairing it with the mastery achievement's name token and an icon from the
 * character's asset bundle.
 */
using RoR2;
using SpartanMod.Modules.Achievements;
using UnityEngine;
using SpartanMod.Survivors.Spartan.Achievements;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanUnlockables
    {
        public static UnlockableDef characterUnlockableDef = null;
        public static UnlockableDef masterySkinUnlockableDef = null;

        public static void Init()
        {
            // The icon is loaded through the static survivor instance's asset bundle, so this has
            // to run after that instance and its bundle exist.
            masterySkinUnlockableDef = Modules.Content.CreateAndAddUnlockbleDef(SpartanSurvivor.SPARTAN_PREFIX + "masteryUnlockable",
                Modules.Tokens.GetAchievementNameToken(SpartanSurvivor.SPARTAN_PREFIX + "masteryAchievement"),
                Modules.Characters.CharacterBase<SpartanSurvivor>.instance.assetBundle.LoadAsset<Sprite>("texMasteryAchievement"));
        }
    }
}
