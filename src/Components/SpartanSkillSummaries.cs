/*
 * Hooks the rebuild of ability strips on the character select screen. Strips whose icon is a known
 * Spartan icon get a short replacement description, and the original description moves into the
 * keyword text ahead of any existing keywords. Init adds the hook at most once. Every other strip
 * passes through unchanged.
 */
using RoR2.UI;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Replaces only the overview copy of known ability icons; the original
    /// description is moved in front of the keyword text.
    /// </summary>
    internal static class SpartanSkillSummaries
    {
        private static bool hooked;

        internal static void Init()
        {
            // Stops a second subscription; with two, each strip would be rewritten twice and its
            // description moved twice.
            if (hooked)
            {
                return;
            }
            hooked = true;
            On.RoR2.UI.CharacterSelectController.RebuildStrip += RebuildStrip;
        }

        private static void RebuildStrip(On.RoR2.UI.CharacterSelectController.orig_RebuildStrip orig,
            CharacterSelectController self, RectTransform strip, CharacterSelectController.StripDisplayData data)
        {
            string replacement = null;
            if (data.icon)
            {
                // These keys are the sprite names set by SpartanSkillIcons. When an icon fell back
                // to the original, its name does not match and the strip is left alone.
                switch (data.icon.name)
                {
                    case "SpartanIcon-aegis":
                        replacement = "Gain <style=cIsHealing>25% more Barrier</style>. Your Barrier <style=cIsHealing>decays 25% slower</style>.";
                        break;
                    case "SpartanIcon-spear":
                        replacement = "<style=cIsUtility>Agile.</style> Throw a spear for <style=cIsDamage>350% damage</style>. <style=cIsUtility>3 charges</style>; attack speed improves recharge.";
                        break;
                    case "SpartanIcon-shield-bash":
                        replacement = "Bash for <style=cIsDamage>300% damage</style>, knock back and <style=cIsDamage>reduce armor</style>. Gain <style=cIsHealing>Barrier</style>; misses recharge faster.";
                        break;
                    case "SpartanIcon-charge-slam":
                        replacement = "<style=cIsUtility>2 charges.</style> Charge through enemies, or <style=cIsUtility>aim down to Slam</style> and launch a <style=cIsDamage>stunning shockwave</style>.";
                        break;
                    case "SpartanIcon-for-sparta":
                        replacement = "Choose a landing point and dive for <style=cIsDamage>1200% damage</style> plus a shockwave. Grant <style=cIsHealing>ally Barrier</style> and raise a <style=cIsUtility>shield arena</style>.";
                        break;
                }
            }
            if (replacement != null)
            {
                string original = data.descriptionString;
                // Example: description D and keywords K become keywords "D", a blank line, then
                // "K"; if K is empty, the keywords are just D.
                data.keywordString = original + (string.IsNullOrEmpty(data.keywordString)
                    ? "" : "\n\n" + data.keywordString);
                data.descriptionString = replacement;
            }
            // orig always runs, so the strip is built whether or not the text was replaced.
            orig(self, strip, data);
        }
    }
}
