/*
 * Registers the Spartan's display strings with the mod's language helper. Each key is
 * SpartanSurvivor.SPARTAN_PREFIX plus a suffix, and the suffixes must match the tokens
 * SpartanSurvivor puts into its body info, passive and skill definitions. Most numbers in the
 * descriptions are fixed text. Changing a stock, recharge or damage value elsewhere therefore also
 * means editing the matching string here. Only the sword, handgun and bomb texts read their damage
 * from the state classes.
 */
using System;
using SpartanMod.Modules;
using SpartanMod.Survivors.Spartan;
using SpartanMod.Survivors.Spartan.Achievements;
using SpartanMod.Survivors.Spartan.Components;
using SpartanMod.Survivors.Spartan.SkillStates;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanTokens
    {
        /// <summary>
        /// Only forwards to AddHenryTokens. SpartanSurvivor.InitializeCharacter calls it once.
        /// </summary>
        public static void Init()
        {
            AddHenryTokens();
        }
        #region Henry
        public static void AddHenryTokens()
        {
            string prefix = SpartanSurvivor.SPARTAN_PREFIX;

            // The style tags are RoR2 rich-text styles that colour each skill name. Each pair of
            // Environment.NewLine leaves a blank line between paragraphs.
            string descText = 
                $"The Spartan is an armored frontline fighter who breaks enemy defenses and protects allies with Barrier." + 
                Environment.NewLine + Environment.NewLine +
                $"<style=cIsUtility>Spear Throw</style> reaches airborne enemies. Attack speed quickly replenishes your three spears." + 
                Environment.NewLine + Environment.NewLine +
                $"<style=cIsUtility>Shield Bash</style> weakens armor and grants Barrier. Use it before your hardest hits." + 
                Environment.NewLine + Environment.NewLine +
                $"<style=cIsUtility>Shield Charge / Shield Slam</style> shares two charges. Aim downward to Slam; otherwise, brace and Charge." + 
                Environment.NewLine + Environment.NewLine +
                $"<style=cIsUtility>For Sparta!</style> lets you choose your landing point, scatter enemies, and shelter allies inside a shield arena.";
            // Flavour lines for the end of a run: the first for a win, the second for a failed
            // escape.
            string outroText = "..and so he left, searching for a new identity.";
            string outroFailureText = "..and so he vanished, forever a blank slate.";

            Language.Add(prefix + "NAME", "Spartan");
            Language.Add(prefix + "DESCRIPTION", descText);
            Language.Add(prefix + "SUBTITLE", "The Chosen One");
            Language.Add(prefix + "LORE", "sample lore");
            Language.Add(prefix + "OUTRO_FLAVOR", outroText);
            Language.Add(prefix + "OUTRO_FAILURE", outroFailureText);
            Language.Add(prefix + "MASTERY_SKIN_NAME", "Alternate");

            Language.Add(prefix + "PASSIVE_NAME", "Aegis");
            // Fixed text. If the Aegis components change their rates, this string must be edited
            // by hand.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", 
                $"Gain <style=cIsHealing>25% more Barrier</style> from all sources. " +
                $"Your Barrier <style=cIsHealing>decays 25% slower</style>.");

            Language.Add(prefix + "PRIMARY_SPEAR_NAME", "Spear Throw");
            // Mirrors the primary definition: baseMaxStock 3, baseRechargeInterval 1.5, and the
            // restock multiplier 2.0 that the text calls "double strength". The 350% damage and
            // 0.18 s spacing are plain text as well.
            Language.Add(prefix + "PRIMARY_SPEAR_DESCRIPTION",
                $"Throw a spear for <style=cIsDamage>350% damage</style>. " +
                $"Holds <style=cIsUtility>3 charges</style>; recharge one every <style=cIsUtility>1.5 seconds</style>. " +
                $"Bonus attack speed improves recharge speed at <style=cIsUtility>double strength</style> and throw speed at <style=cIsUtility>20% strength</style>, with at least 0.18 seconds between throws.");

            Language.Add(prefix + "PRIMARY_SLASH_NAME", "Sword");
            // Interpolates SlashCombo.damageCoefficient times 100. A coefficient of 2.8, for
            // example, prints "280% damage".
            Language.Add(prefix + "PRIMARY_SLASH_DESCRIPTION",
                "<style=cIsUtility>Agile.</style>" +
                $"Swing forward for <style=cIsDamage>{SlashCombo.damageCoefficient * 100f}% damage</style>.");

            Language.Add(prefix + "SECONDARY_BASH_NAME", "Shield Bash");
            // The 5-second recharge matches baseRechargeInterval 5 in the secondary definition.
            // The 18.75% cap equals three hits at 6.25% each.
            Language.Add(prefix + "SECONDARY_BASH_DESCRIPTION",
                "Sweep your shield through a <style=cIsUtility>200-degree arc with 8m reach</style>, dealing " +
                "<style=cIsDamage>300% damage</style> and pushing enemies away. " +
                "Reduce their <style=cIsDamage>armor by 60 for 8 seconds</style>; repeated hits refresh the duration.\n\n" +
                "Gain <style=cIsHealing>6.25% maximum-health Barrier per enemy hit</style>, up to " +
                "<style=cIsHealing>18.75% per Bash</style>, including Aegis. " +
                "<style=cIsUtility>5-second recharge</style>; missing refunds <style=cIsUtility>50% of the recharge time</style>.");

            Language.Add(prefix + "SECONDARY_GUN_NAME", "Handgun");
            // Same pattern as the sword: Shoot.damageCoefficient is scaled by 100 and printed.
            Language.Add(prefix + "SECONDARY_GUN_DESCRIPTION",
                 "<style=cIsUtility>Agile.</style>" +
                $"Fire a handgun for <style=cIsDamage>{Shoot.damageCoefficient * 100f}% damage</style>.");

            Language.Add(prefix + "UTILITY_ADVANCE_NAME", "Shield Charge / Shield Slam");
            // "2 charges" and "7 seconds" mirror baseMaxStock 2 and baseRechargeInterval 7 of the
            // utility definition. Charge and Slam share charges because both come from that one
            // definition.
            Language.Add(prefix + "UTILITY_ADVANCE_DESCRIPTION", 
                "Holds <style=cIsUtility>2 charges</style>; recharge one every <style=cIsUtility>7 seconds</style>.\n\n" +
                "<style=cIsUtility>Charge:</style> Brace briefly, then dash through enemies for <style=cIsDamage>400% damage</style>, pushing them aside. Movement speed increases dash speed, distance, and damage, up to <style=cIsDamage>1000%</style>. Works in the air and cancels downward momentum.\n\n" +
                "<style=cIsUtility>Slam:</style> Aim more than <style=cIsUtility>30 degrees downward</style> to hop and dive toward your aimed ground location. Deal " +
                "<style=cIsDamage>600% impact damage</style> within <style=cIsUtility>3.75m</style> and launch a <style=cIsUtility>12m forward shockwave</style> for <style=cIsDamage>300%-1000% damage</style>, increasing with fall distance and travel. " +
                "Both hits <style=cIsUtility>stun for 1 second</style>; the wave knocks enemies forward. Stop on impact and prevent landing fall damage.");

            Language.Add(prefix + "UTILITY_ROLL_NAME", "Roll");
            // The 300 armor figure equals what the stats hook in SpartanSurvivor adds for the
            // armor buff.
            Language.Add(prefix + "UTILITY_ROLL_DESCRIPTION", $"Roll a short distance, gaining <style=cIsUtility>300 armor</style>. <style=cIsUtility>You cannot be hit during the roll.</style>");

            Language.Add(prefix + "SPARTA_CONFIRM_NAME", "Confirm Landing");
            // Shown for spartaConfirmSkillDef. The note that it uses no spear matches that
            // definition's requiredStock and stockToConsume of 0.
            Language.Add(prefix + "SPARTA_CONFIRM_DESCRIPTION", $"Confirm the marked landing location for <style=cIsUtility>For Sparta!</style>. Does not consume a spear.");

            Language.Add(prefix + "SPECIAL_SPARTA_NAME", "For Sparta!");
            // The 30-second recharge mirrors baseRechargeInterval 30 of the special definition.
            // The Spartan's own 18.75% is the 15% raised by Aegis's 25%: 15 × 1.25 = 18.75.
            Language.Add(prefix + "SPECIAL_SPARTA_DESCRIPTION",
                "Leap and hover for up to <style=cIsUtility>5 seconds</style> to choose a ground target within <style=cIsUtility>80m horizontally</style>, with no downward distance limit. " +
                "Press <style=cIsUtility>Primary or Special</style> to dive; Utility cancels aiming.\n\n" +
                "Deal <style=cIsDamage>1200% impact damage</style> within <style=cIsUtility>10m</style> plus a <style=cIsDamage>400% shockwave</style> within <style=cIsUtility>16m</style>, knocking enemies back. Grant allies within 16m <style=cIsHealing>15% maximum-health Barrier</style> (<style=cIsHealing>18.75% for yourself</style> with Aegis).\n\n" +
                "Create a <style=cIsUtility>12m-radius shield arena for 8 seconds</style> that blocks enemies and incoming attacks crossing its walls. Allies can pass through. " +
                "Prevent landing fall damage and recover for <style=cIsUtility>0.25 seconds</style>. <style=cIsUtility>30-second recharge</style>.");

            Language.Add(prefix + "SPECIAL_BOMB_NAME", "Bomb");
            // Interpolates ThrowBomb.damageCoefficient times 100, like the other two
            // coefficient-driven texts.
            Language.Add(prefix + "SPECIAL_BOMB_DESCRIPTION",
                $"Throw a bomb for <style=cIsDamage>{ThrowBomb.damageCoefficient * 100f}% damage</style>.");
            // Keys come from the Tokens helpers applied to SpartanMasteryAchievement.identifier.
            // SpartanUnlockables calls the same name helper for the mastery unlockable, so both
            // resolve to this string.
            Language.Add(Tokens.GetAchievementNameToken(SpartanMasteryAchievement.identifier), "Spartan: Mastery");
            Language.Add(Tokens.GetAchievementDescriptionToken(SpartanMasteryAchievement.identifier), "As Spartan, beat the game or obliterate on Monsoon.");
        }
        #endregion
    }
}
