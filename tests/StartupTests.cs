// The plug-in loads and registers the Spartan, its text and its select screen, and a run starts.
using System.IO;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SpartanMod.Survivors.Spartan;
using UnityEngine;
using Xunit;

namespace SpartanMod.Tests
{
    /// <summary>
    /// Xunit facts check the mod's startup through the shared Game host: the plug-in and survivor
    /// singletons, the body, skill, skin, unlockable, achievement, AI-master and entity-state
    /// registrations, the text behind every token, the character-select strips, and a run driven by
    /// text commands. Most facts start a run with Game.NewRun and read the player body it returns.
    /// The first and fourth facts read the host without starting a run. The last fact points the
    /// host's Output at a StringWriter and puts TextWriter.Null back in finally, so later facts
    /// don't write into it.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void PluginLoadInitializesTheSurvivorOnceAndHandsOnItsContent()
        {
            var host = Game.Host;
            Assert.IsType<SpartanPlugin>(host.Plugin);
            // Same, not Equal: the host's plug-in must be the very object the static instance
            // field holds.
            Assert.Same(host.Plugin, SpartanPlugin.instance);
            Assert.NotNull(SpartanSurvivor.instance);
            // The name lookup must hand back the prefab object the survivor built.
            Assert.Same(SpartanSurvivor.instance.bodyPrefab, BodyCatalog.FindBodyPrefab("SpartanBody"));
            // Single with a predicate fails on zero matches and on two, so a double registration
            // of the body is caught here.
            Assert.Single(SurvivorCatalog.allSurvivorDefs, s => s.bodyPrefab == SpartanSurvivor.instance.bodyPrefab);
        }

        [Fact]
        public void SurvivorIsRegisteredWithItsBodySkillsSkinUnlockableAchievementMasterAndStates()
        {
            var player = Game.NewRun();
            Assert.Equal("INSANITY_SPARTAN_NAME", Game.Host.Survivor.displayNameToken);
            // One tuple compares all four base stats and shows them together when any differs.
            Assert.Equal((110f, 1.5f, 0f, 1), (player.maxHealth, player.regen, player.armor, player.maxJumpCount));
            var skills = player.skillLocator;
            Assert.Equal("INSANITY_SPARTAN_PASSIVE_NAME", skills.passiveSkill.skillNameToken);
            // The order is primary, secondary, utility, special, matching the four names one for
            // one.
            Assert.Equal(new[] { "SpartanSpearThrow", "SpartanShieldBash", "SpartanShieldAdvance", "SpartanForSparta" },
                new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => s.skillDef.skillName));
            // Assert.True on a component uses Unity's bool conversion, which is false when the
            // component is missing.
            Assert.True(player.GetComponent<SpartanMod.Survivors.Spartan.Components.AegisPassive>());
            var skins = SpartanSurvivor.instance.prefabCharacterModel.GetComponent<ModelSkinController>().skins;
            Assert.Equal("DEFAULT_SKIN", Assert.Single(skins).nameToken);
            Assert.Contains(UnlockableCatalog.allUnlockables, u => u.cachedName == "INSANITY_SPARTAN_masteryUnlockable");
            Assert.Equal("INSANITY_SPARTAN_masteryUnlockable",
                AchievementManager.GetAchievementDef("INSANITY_SPARTAN_masteryAchievement").unlockableRewardIdentifier);
            Assert.Same(SpartanSurvivor.instance.bodyPrefab,
                MasterCatalog.FindMasterPrefab("SpartanMonsterMaster").GetComponent<CharacterMaster>().bodyPrefab);
            // Every state type in the skill-state namespace is counted, so adding or removing a
            // state there changes the expected 15.
            Assert.Equal(15, EntityStateCatalog.allStateTypes.Count(t => t.Namespace == "SpartanMod.Survivors.Spartan.SkillStates"));
        }

        [Fact]
        public void EveryTokenTheSurvivorSkillsPassiveAndAchievementUseHasText()
        {
            Game.NewRun();
            var survivor = Game.Host.Survivor;
            var body = survivor.bodyPrefab.GetComponent<CharacterBody>();
            var skills = body.GetComponent<SkillLocator>();
            // Every variant of every skill family is taken, not just the equipped one, and the
            // separate confirm skill def is appended because no family holds it.
            var defs = skills.allSkills.SelectMany(s => s.skillFamily.variants.Select(v => v.skillDef))
                .Append(SpartanSurvivor.spartaConfirmSkillDef).ToList();
            var achievement = AchievementManager.GetAchievementDef("INSANITY_SPARTAN_masteryAchievement");
            var tokens = new[] { survivor.displayNameToken, survivor.descriptionToken, survivor.outroFlavorToken,
                    survivor.mainEndingEscapeFailureFlavorToken, body.baseNameToken, body.subtitleNameToken,
                    skills.passiveSkill.skillNameToken, skills.passiveSkill.skillDescriptionToken,
                    achievement.nameToken, achievement.descriptionToken }
                .Concat(defs.SelectMany(d => new[] { d.skillNameToken, d.skillDescriptionToken }.Concat(d.keywordTokens ?? new string[0])));
            foreach (string token in tokens)
                Assert.NotEqual(token, Language.GetString(token));
            Assert.Equal("Spartan: Mastery", Language.GetString(achievement.nameToken));
        }

        [Fact]
        public void CharacterSelectShowsEmbeddedIconsAndShortSummariesWithTheFullTextInFrontOfTheKeywords()
        {
            var strips = Game.Host.Strips;
            Assert.Equal(new[] { "SpartanIcon-aegis", "SpartanIcon-spear", "SpartanIcon-shield-bash", "SpartanIcon-charge-slam", "SpartanIcon-for-sparta" },
                strips.Select(s => s.icon.name));
            // Index 1 is the spear, because the icon order above puts the passive first.
            var spear = strips[1];
            Assert.StartsWith("<style=cIsUtility>Agile.</style> Throw a spear", spear.descriptionString);
            string full = Language.GetString("INSANITY_SPARTAN_PRIMARY_SPEAR_DESCRIPTION");
            // The keyword box starts with the full description and a blank line, and the keywords
            // come after it.
            Assert.StartsWith(full + "\n\n", spear.keywordString);
            // The passive has no keywords: its full text alone moves there.
            Assert.Equal(Language.GetString("INSANITY_SPARTAN_PASSIVE_DESCRIPTION"), strips[0].keywordString);
            var portrait = (Texture)Game.Host.Survivor.bodyPrefab.GetComponent<CharacterBody>().portraitIcon;
            // The portrait is checked as a 4 by 4 texture.
            Assert.Equal((4, 4), (portrait.width, portrait.height));
        }

        [Fact]
        public void RunStartsWithTheSpartanAtTheOriginAndTheCommandsDriveIt()
        {
            var output = new StringWriter();
            var host = Game.Host;
            var player = Game.NewRun();
            // Output is swapped only after NewRun, so only the commands' output is captured.
            host.Output = output;
            try
            {
                // ProjectOnPlane drops the height, so only the horizontal distance from the origin
                // must be under 0.01.
                Assert.True(Vector3.ProjectOnPlane(player.transform.position, Vector3.up).magnitude < 0.01f);
                Assert.True(player.characterMotor.isGrounded);
                float before = Time.time;
                Assert.True(host.Execute("wait 1"));
                // One "wait 1" must move Time.time by one second, give or take 0.01.
                Assert.InRange(Time.time - before, 0.99f, 1.01f);
                Assert.True(host.Execute("enemy 0 0 20"));
                Assert.Contains(CharacterBody.readOnlyInstancesList, b => b.teamComponent.teamIndex == TeamIndex.Monster);
                Assert.True(host.Execute("status"));
                Assert.Contains("SpartanBody (player); team Player", output.ToString());
                // Execute reports false for this press, which the host doesn't accept.
                Assert.False(host.Execute("press nothing"));
            }
            finally { host.Output = TextWriter.Null; }
        }
    }
}
