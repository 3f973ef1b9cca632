/*
 * Creates the mastery skin unlockable from the mastery achievement's identifiers and icon, and
 * stores it in a static field. Init assigns only that field and needs SpartanSurvivor.instance to
 * have its asset bundle loaded.
 */
using SpartanMod.Modules;
using SpartanMod.Survivors.Spartan.Achievements;
using UnityEngine;
using RoR2;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanUnlockables
    {
        public static UnlockableDef characterUnlockableDef = null;

        public static UnlockableDef masterySkinUnlockableDef = null;

        public static void Init()
        {
            masterySkinUnlockableDef = Content.CreateAndAddUnlockbleDef(
                SpartanMasteryAchievement.unlockableIdentifier,
                Modules.Tokens.GetAchievementNameToken(SpartanMasteryAchievement.identifier),
                SpartanSurvivor.instance.assetBundle.LoadAsset<Sprite>("texMasteryAchievement"));
        }
    }
}
