// Aegis, the armor buff's stat hook, the custom model, the walk-animation damping, the AI master, the
// mastery achievement and the config file, run through the plug-in as the example starts it.
using System.IO;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using SpartanMod.Survivors.Spartan;
using SpartanMod.Survivors.Spartan.Components;
using SpartanMod.Survivors.Spartan.SkillStates;
using UnityEngine;
using Xunit;

namespace SpartanMod.Tests
{
    public class PassiveModelAchievementTests
    {
        /// <summary>
        /// Reads the walk-speed float from the model's Animator, so the animation speed can be
        /// compared with the body's real move speed.
        /// </summary>
        static float WalkSpeed(CharacterBody body) =>
            body.modelLocator.modelTransform.GetComponent<Animator>().GetFloat(AnimationParameters.walkSpeed);

        /// <summary>
        /// Instantiates a new copy of the bundled model prefab instead of using the live body's
        /// model, so install and rollback checks start from an untouched hierarchy and leave the
        /// running player alone.
        /// </summary>
        static CharacterModel FreshModel() =>
            Object.Instantiate(SpartanSurvivor.instance.assetBundle.LoadAsset<GameObject>("mdlHenry")).GetComponent<CharacterModel>();

        [Fact]
        public void AegisAddsAQuarterToBashBarrierAndSlowsItsDecay()
        {
            // The dummy stands 3 m straight ahead and the aim point is at its height, so the bash
            // takes it as its only target.
            HealthComponent health = Game.NewRun().healthComponent;
            Game.Dummy(0f, 0f, 3f);
            Game.Host.Aim(new Vector3(0f, 1f, 3f));
            Game.Tap(SkillSlot.Secondary);
            // Polls in 0.02 s steps for up to one second until barrier first appears, so it is
            // read right after being granted; this is why the range below allows only one step of
            // decay.
            for (int i = 0; i < 50 && health.barrier == 0f; i++) Game.Wait(0.02f);
            // One enemy: 5% of 110 x 1.25 = 6.875, less at most one step of decay.
            Assert.InRange(health.barrier, 6.875f - 0.06f, 6.875f);
            // Over 2 s at 2.75 per second the barrier loses 5.5, which is less than the 6.875
            // granted. Without the 0.75 factor the rate would be about 3.67 per second and the
            // loss about 7.33, which falls outside the band.
            float start = health.barrier;
            Game.Wait(2f);
            // 110 / 30 x 0.75 = 2.75 per second.
            Assert.InRange(start - health.barrier, 5.49f, 5.51f);
        }

        [Fact]
        public void AegisLeavesBodiesWithoutAegisPassiveUnchanged()
        {
            CharacterBody player = Game.NewRun();
            CharacterBody dummy = Game.Dummy(5f, 0f, 0f);
            // The dummy has no AegisPassive, so it takes the barrier at face value and decays at
            // the game's own rate: 8 falls to 4 in 1.5 s, or 2.67 per second.
            dummy.healthComponent.AddBarrier(8f);
            Assert.Equal(8f, dummy.healthComponent.barrier);
            Game.Wait(1.5f);
            Assert.InRange(dummy.healthComponent.barrier, 3.99f, 4.01f); // 80 / 30 per second
            // DestroyImmediate removes the component before RecalculateStats runs; a plain Destroy
            // only takes effect at the end of the frame. Afterwards both effects must be gone: 11
            // barrier stays 11 rather than 13.75, and decay returns to the plain 110 / 30.
            Object.DestroyImmediate(player.GetComponent<AegisPassive>());
            player.RecalculateStats();
            player.healthComponent.AddBarrier(11f);
            Assert.Equal(11f, player.healthComponent.barrier);
            Assert.Equal(110f / 30f, player.barrierDecayRate, 4);
        }

        [Fact]
        public void ArmorBuffGivesThreeHundredArmorWhileItLasts()
        {
            CharacterBody player = Game.NewRun();
            CharacterBody dummy = Game.Dummy(5f, 0f, 0f);
            // Forcing Roll on the Body machine applies the armor buff. The buff must reach the
            // player within 0.1 s and never the dummy, so the stat hook keys on the buff and not
            // on every body.
            EntityStateMachine.FindByCustomName(player.gameObject, "Body").SetNextState(new Roll());
            Game.Wait(0.1f);
            Assert.True(player.HasBuff(SpartanBuffs.armorBuff));
            Assert.Equal(300f, player.armor);
            Assert.Equal(0f, dummy.armor);
            // After 0.6 s more the roll is over and its buff is gone, so the armor is back to 0.
            Game.Wait(0.6f);
            Assert.Equal("GenericCharacterMain", Game.State(player, "Body"));
            Assert.False(player.HasBuff(SpartanBuffs.armorBuff));
            Assert.Equal(0f, player.armor);
            // A timed buff: the armor goes when the buff runs out.
            player.AddTimedBuff(SpartanBuffs.armorBuff, 1f);
            // Armor is read straight after AddTimedBuff with no wait. After 1.1 s the 1 s buff has
            // expired and the armor is 0 again.
            Assert.Equal(300f, player.armor);
            Game.Wait(1.1f);
            Assert.Equal(0f, player.armor);
        }

        [Fact]
        public void SpartanModelIsInstalledOnBodyAndDisplay()
        {
            // The installed model has a SpartanVisual child and a SpartanLegacyArmature child, and
            // keeps a transform named Armature directly under the model root with a ROOT bone
            // under it.
            CharacterBody player = Game.NewRun();
            Transform model = player.modelLocator.modelTransform;
            Transform visual = model.Find("SpartanVisual");
            Transform rig = model.Find("Armature");
            Assert.True(visual);
            Assert.True(model.Find("SpartanLegacyArmature"));
            Assert.True(rig.parent == model && rig.Find("ROOT"));
            HurtBox hurtBox = model.GetComponentInChildren<HurtBox>();
            Assert.True(hurtBox.transform.IsChildOf(rig));
            // Besides hanging under the new rig, the hurtbox keeps the entityPrecise layer. The
            // Chest locator entry must also resolve under the rig, so anything attached there
            // follows the new skeleton.
            Assert.Equal(LayerIndex.entityPrecise.intVal, hurtBox.gameObject.layer);
            Assert.True(model.GetComponent<ChildLocator>().FindChild("Chest").IsChildOf(rig));
            Assert.Equal("Spartan_ChargeBrace", SpartanVisualSetup.chargeBraceClip.name);
            Assert.Equal("Spartan_ChargeDash", SpartanVisualSetup.chargeDashClip.name);
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            // Every base renderer info must point at a renderer under SpartanVisual, so
            // CharacterModel's per-renderer effects are drawn on the new mesh.
            Assert.All(characterModel.baseRendererInfos, info => Assert.True(info.renderer.transform.IsChildOf(visual)));
            // The legacy renderers stay hidden: the guard turns them off again.
            Renderer old = model.Find("Model").GetComponent<Renderer>();
            Assert.False(old.enabled);
            // The old renderer is re-enabled by hand and one 0.02 s tick is stepped; it is off
            // again, so the guard acts every step and not only at install.
            old.enabled = true;
            Game.Wait(0.02f);
            Assert.False(old.enabled);
            // On the model path the spear stock is shown by SpartanModelSpearStock, and no
            // CarriedSpears component is added.
            Assert.True(player.GetComponent<SpartanModelSpearStock>());
            Assert.False(player.GetComponent<CarriedSpears>());
            Assert.Equal("SpartanSpearGhost", SpartanAssets.spearProjectilePrefab.GetComponent<ProjectileController>().ghostPrefab.name);
            // The character-select display gets the same visual, and its SpartanDisplayPose holds
            // the very clip object used in game, since Assert.Same compares references rather than
            // names.
            GameObject display = Game.Host.Survivor.displayPrefab;
            Assert.True(display.transform.Find("SpartanVisual"));
            Assert.Same(SpartanVisualSetup.chargeBraceClip, display.GetComponent<SpartanDisplayPose>().poseClip);
            // The healing flash (about 0.85 green 0.1 s after a heal) is cut to a fifth.
            player.healthComponent.health = 50f;
            player.healthComponent.Heal(10f, default(ProcChainMask));
            Game.Wait(0.1f);
            var block = new MaterialPropertyBlock();
            characterModel.baseRendererInfos[0].renderer.GetPropertyBlock(block);
            // The green channel is read from the first renderer's property block. With the cut,
            // 0.85 becomes 0.17, which lies inside the 0.1–0.2 range.
            Assert.InRange(block.GetColor(Shader.PropertyToID("_FlashColor")).g, 0.1f, 0.2f);
        }

        [Fact]
        public void FailedModelSwapRollsEverythingBack()
        {
            Game.NewRun();
            // Records each piece the install touches (armature, hurtbox parent, Chest entry,
            // renderer-info array, animator controller, child count) so each can be compared by
            // reference after the failed attempt.
            CharacterModel model = FreshModel();
            Transform armature = model.transform.Find("Armature");
            HurtBox hurtBox = model.GetComponentInChildren<HurtBox>();
            Transform hurtBoxParent = hurtBox.transform.parent;
            Transform chest = model.GetComponent<ChildLocator>().FindChild("Chest");
            var infos = model.baseRendererInfos;
            Animator animator = model.GetComponent<Animator>();
            RuntimeAnimatorController controller = animator.runtimeAnimatorController;
            int children = model.transform.childCount;
            Shader shader = Modules.Materials.hotpoo;
            Modules.Materials.hotpoo = null; // the material step throws after the rig has moved
            try
            {
                // Apply reports the failure by returning false instead of throwing. The finally
                // puts the shader back, because the plug-in is shared by every test in the
                // process.
                Assert.False(SpartanVisualSetup.Apply(model));
            }
            finally
            {
                Modules.Materials.hotpoo = shader;
            }
            // After the failure the model must match the recorded state exactly, with every
            // renderer enabled again, including inactive ones.
            Assert.Equal(children, model.transform.childCount);
            Assert.False(model.transform.Find("SpartanVisual"));
            Assert.Same(armature, model.transform.Find("Armature"));
            Assert.Same(hurtBoxParent, hurtBox.transform.parent);
            Assert.Same(chest, model.GetComponent<ChildLocator>().FindChild("Chest"));
            Assert.Same(infos, model.baseRendererInfos);
            Assert.Same(controller, animator.runtimeAnimatorController);
            Assert.All(model.GetComponentsInChildren<Renderer>(true), r => Assert.True(r.enabled));
            // The model is left as it was, so a later install works.
            Assert.True(SpartanVisualSetup.Apply(model));
        }

        [Fact]
        public void ConfigFileHoldsTheModelOptionAndOffKeepsThePlainModel()
        {
            Game.NewRun();
            var config = SpartanPlugin.instance.Config;
            // The file is read from disk as the plug-in wrote it; the three checks pin the section
            // header, the default-value note and the key line.
            string text = File.ReadAllText(config.ConfigFilePath);
            Assert.Contains("[Visual Test]", text);
            Assert.Contains("# Default value: true", text);
            Assert.Contains("Enable Spartan model = true", text);
            try
            {
                // Rewriting the key in the file and calling Reload shows the entry is read back
                // from disk, not just held in memory.
                File.WriteAllText(config.ConfigFilePath, text.Replace("Enable Spartan model = true", "Enable Spartan model = false"));
                config.Reload();
                Assert.False(SpartanConfig.enableSpartanModel.Value);
                CharacterModel model = FreshModel();
                // With the option off, Apply returns false and leaves the fresh model with its
                // original renderers, all enabled.
                Assert.False(SpartanVisualSetup.Apply(model));
                Assert.False(model.transform.Find("SpartanVisual"));
                Assert.All(model.GetComponentsInChildren<Renderer>(true), r => Assert.True(r.enabled));
            }
            finally
            {
                // Restores the entry to true whatever the outcome, because later tests in the same
                // process rely on the model being on.
                SpartanConfig.enableSpartanModel.Value = true;
            }
        }

        [Fact]
        public void WalkAnimationIsDampedForSpartansOnly()
        {
            CharacterBody player = Game.NewRun();
            CharacterBody dummy = Game.Dummy(5f, 0f, 0f);
            // One tick lets the dummy's Body state start before its model is given an Animator.
            Game.Wait(0.02f);
            // The dummy gets a fresh Animator, set as its Body state's modelAnimator, so the same
            // parameter can be read on a non-Spartan body; the cast requires that state to be a
            // BaseCharacterMain.
            Animator dummyAnimator = dummy.modelLocator.modelTransform.gameObject.AddComponent<Animator>();
            ((BaseCharacterMain)EntityStateMachine.FindByCustomName(dummy.gameObject, "Body").state).modelAnimator = dummyAnimator;
            // The hook adds 1 to every body's move-speed multiplier, which doubles the player's 7
            // to 14.
            RecalculateStatsAPI.StatHookEventHandler doubleSpeed = (body, args) => args.moveSpeedMultAdd += 1f;
            RecalculateStatsAPI.GetStatCoefficients += doubleSpeed;
            try
            {
                player.RecalculateStats();
                dummy.RecalculateStats();
                Game.Wait(0.04f);
                Assert.Equal(14f, player.moveSpeed);
                Assert.Equal(9.45f, WalkSpeed(player), 3); // 7 x (1 + 1 x 0.35)
                // The dummy's parameter is its plain move speed, 12 with the hook, so the damping
                // applies to Spartans only.
                Assert.Equal(12f, WalkSpeed(dummy), 3);
                // Sprinting: the baseline is 7 x 1.45, so 20.3 gives 10.15 x 1.35.
                Game.Host.PlayerController.moveVector = Vector3.forward;
                Game.Host.PlayerController.sprintButton = true;
                Game.Wait(0.1f);
                Assert.True(player.isSprinting);
                // 10.15 × 1.35 = 13.7025, compared to two decimals.
                Assert.Equal(10.15f * 1.35f, WalkSpeed(player), 2);
            }
            finally
            {
                // GetStatCoefficients is a static event, so the hook is removed in finally;
                // otherwise it would double speeds in every later test.
                RecalculateStatsAPI.GetStatCoefficients -= doubleSpeed;
            }
        }

        [Fact]
        public void GaitFormulaEdges()
        {
            // Together these cases pin the formula. At or below the baseline, or with a baseline
            // of zero or less, the speed passes through unchanged. Above it the result is baseline
            // × (1 + 0.35 × excess ratio), capped at 1.65 × baseline.
            Assert.Equal(5f, SpartanGaitSpeed.ScaledSpeed(5f, 7f));     // below the baseline
            Assert.Equal(7f, SpartanGaitSpeed.ScaledSpeed(7f, 7f));     // at it
            Assert.Equal(10f, SpartanGaitSpeed.ScaledSpeed(10f, 0f));   // no baseline
            Assert.Equal(10f, SpartanGaitSpeed.ScaledSpeed(10f, -1f));
            Assert.Equal(7f * 1.6f, SpartanGaitSpeed.ScaledSpeed(7f * (1f + 0.6f / 0.35f), 7f), 3); // just under the cap
            // 70 is ten times the baseline; uncapped it would give 7 × (1 + 0.35 × 9) = 29.05, so
            // the result here is the cap.
            Assert.Equal(7f * 1.65f, SpartanGaitSpeed.ScaledSpeed(70f, 7f), 3);                      // capped
        }

        [Fact]
        public void SpartanMonsterMasterDrivesASpartanBodyWithItsSkills()
        {
            Game.NewRun();
            // The master spawns on the monster team 12 m ahead of the player.
            CharacterMaster master = Game.Host.SpawnMaster("SpartanMonsterMaster", TeamIndex.Monster, new Vector3(0f, 0f, 12f));
            CharacterBody body = master.GetBody();
            Assert.Equal("SpartanBody", body.name);
            Assert.True(master.GetComponent<BaseAI>());
            // Collects the slot of every AISkillDriver; each of the four slots must have at least
            // one driver.
            var slots = master.GetComponents<AISkillDriver>().Select(d => d.skillSlot).ToArray();
            Assert.Contains(SkillSlot.Primary, slots);
            Assert.Contains(SkillSlot.Secondary, slots);
            Assert.Contains(SkillSlot.Utility, slots);
            Assert.Contains(SkillSlot.Special, slots);
            // 12 m from the player: the special's driver fits, and For Sparta! is used.
            Game.Wait(1f);
            // A special stock of 0 after one second shows the charge was spent.
            Assert.Equal(0, body.skillLocator.special.stock);
        }

        /// <summary>
        /// Resets the profile before each run, so achievements from an earlier run do not carry
        /// over, then returns the local profile after the ending.
        /// </summary>
        static UserProfile EndAs(string bodyName, DifficultyIndex difficulty, GameEndingDef ending)
        {
            Game.Host.ResetProfile();
            Game.Host.StartRun(difficulty, bodyName);
            Game.Host.EndRun(ending);
            return Game.Host.LocalUser.userProfile;
        }

        [Fact]
        public void MasteryIsGrantedForAMonsoonWinAsSpartan()
        {
            // In the game's difficulty enum, DifficultyIndex.Hard is Monsoon.
            UserProfile profile = EndAs("SpartanBody", DifficultyIndex.Hard, RoR2Content.GameEndings.MainEnding);
            Assert.Contains("INSANITY_SPARTAN_masteryAchievement", profile.achievementsList);
            Assert.Contains("INSANITY_SPARTAN_masteryUnlockable", profile.unlockableNames);
        }

        [Fact]
        public void MasteryNeedsMonsoonAWinOrObliterationAndTheSpartan()
        {
            // An obliteration ending on Monsoon also counts. Each case below starts from a reset
            // profile, so Empty means nothing at all was granted.
            Assert.Contains("INSANITY_SPARTAN_masteryAchievement",
                EndAs("SpartanBody", DifficultyIndex.Hard, RoR2Content.GameEndings.ObliterationEnding).achievementsList);
            Assert.Empty(EndAs("SpartanBody", DifficultyIndex.Normal, RoR2Content.GameEndings.MainEnding).achievementsList);
            Assert.Empty(EndAs("SpartanBody", DifficultyIndex.Hard, RoR2Content.GameEndings.StandardLoss).achievementsList);
            // A Commando win on Monsoon grants neither the achievement nor the unlockable, so the
            // check depends on the body.
            UserProfile commando = EndAs("CommandoBody", DifficultyIndex.Hard, RoR2Content.GameEndings.MainEnding);
            Assert.Empty(commando.achievementsList);
            Assert.Empty(commando.unlockableNames);
        }
    }
}
