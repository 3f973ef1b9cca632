/*
 * Hooks the character select strip rebuild so Spartan skill strips show a short summary. A strip
 * is recognized by the name of its icon sprite, which matches the names SpartanSkillIcons gives.
 * When there is a match, the full description moves into the keyword text and the summary becomes
 * the description, then the original rebuild runs with the changed data.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal static class SpartanSkillSummaries
    {
        static bool hooked;

        internal static void Init()
        {
            // The hooked flag makes repeated Init calls attach the handler only once.
            if (hooked) return;
            hooked = true;
            On.RoR2.UI.CharacterSelectController.RebuildStrip += RebuildStrip;
        }

        static void RebuildStrip(On.RoR2.UI.CharacterSelectController.orig_RebuildStrip orig,
            CharacterSelectController self, RectTransform strip, CharacterSelectController.StripDisplayData data)
        {
            string summary = null;
            // A strip with no icon, or with an icon name not listed here, keeps summary null and
            // is passed through unchanged.
            if (data.icon) switch (data.icon.name)
            {
                case "SpartanIcon-aegis": summary = "Gain <style=cIsHealing>25% more Barrier</style>. Your Barrier <style=cIsHealing>decays 25% slower</style>."; break;
                case "SpartanIcon-spear": summary = "Throw a spear for <style=cIsDamage>350% damage</style>. <style=cIsUtility>3 charges</style>; attack speed improves recharge."; break;
                case "SpartanIcon-shield-bash": summary = "Bash for <style=cIsDamage>300% damage</style>, knock back and <style=cIsDamage>reduce armor</style>. Gain <style=cIsHealing>Barrier</style>; misses recharge faster."; break;
                case "SpartanIcon-charge-slam": summary = "<style=cIsUtility>2 charges.</style> Charge through enemies, or <style=cIsUtility>aim down to Slam</style> and launch a <style=cIsDamage>stunning shockwave</style>."; break;
                case "SpartanIcon-for-sparta": summary = "Choose a landing point and dive for <style=cIsDamage>1200% damage</style> plus a shockwave. Grant <style=cIsHealing>ally Barrier</style> and raise a <style=cIsUtility>shield arena</style>."; break;
            }
            if (summary != null)
            {
                // The original description goes first, followed by any existing keyword text after
                // a blank line, so no text is lost.
                data.keywordString = data.descriptionString + (string.IsNullOrEmpty(data.keywordString) ? "" : "\n\n" + data.keywordString);
                data.descriptionString = summary;
            }
            // The original rebuild always runs, whether or not the data was changed.
            orig(self, strip, data);
        }
    }
}
