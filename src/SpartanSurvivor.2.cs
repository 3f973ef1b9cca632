/*
 * Builds the Spartan survivor on the shared SurvivorBase template. It names the asset bundle and
 * prefabs and describes body stats and renderers. In InitializeCharacter it registers unlockables,
 * states, tokens, assets and buffs, then rebuilds the body's state machines, skills, visuals,
 * skins, AI master and extra components. Each skill definition picks the state machine that runs
 * it: states entered on Body take the place of GenericCharacterMain's movement, while Weapon
 * states run beside it. The confirm skill definition is kept in a static field rather than added
 * to a slot. A global stats hook gives 300 armor to any body carrying the Spartan armor buff.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using SpartanMod.Modules;
using SpartanMod.Modules.Characters;
using SpartanMod.Survivors.Spartan.Components;
using SpartanMod.Survivors.Spartan.SkillStates;
using System.Collections.Generic;
using UnityEngine;
using static SpartanMod.Modules.Skills;

namespace SpartanMod.Survivors.Spartan
{
    /// <summary>
    /// Derives from SurvivorBase parameterised on itself. As SpartanUnlockables shows, this gives a
    /// static instance whose assetBundle other setup code reads.
    /// </summary>
    public class SpartanSurvivor : SurvivorBase<SpartanSurvivor>
    {
        /// <summary>
        /// The base class loads assets through these names. The model and display prefabs still use
        /// the Henry names, so the bundle must contain objects under exactly these strings.
        /// </summary>
        public override string assetBundleName => "spartanspearassets";
        public override string bodyName => "SpartanBody";
        public override string masterName => "SpartanMonsterMaster";
        public override string modelPrefabName => "mdlHenry";
        public override string displayPrefabName => "HenryDisplay";

        /// <summary>
        /// Prefix for every language token the body and its skills reference. SpartanTokens
        /// registers its strings under this same prefix, so both sides stay in step only while they
        /// share it.
        /// </summary>
        public const string SPARTAN_PREFIX = SpartanPlugin.DEVELOPER_PREFIX + "_SPARTAN_";

        public override string survivorTokenPrefix => SPARTAN_PREFIX;

        /// <summary>
        /// Created in AddPrimarySkills but not placed in any skill family there. It is public and
        /// static so it can be reached after initialization.
        /// </summary>
        public static SkillDef spartaConfirmSkillDef;

        /// <summary>
        /// As an expression-bodied property, it builds a new BodyInfo on every read: 110 health,
        /// 1.5 regen, no base armor, and a single jump.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = SPARTAN_PREFIX + "NAME",
            subtitleNameToken = SPARTAN_PREFIX + "SUBTITLE",

            characterPortrait = SpartanPortrait.Get(assetBundle.LoadAsset<Texture>("texHenryIcon")),
            bodyColor = Color.white,
            sortPosition = 100,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 110f,
            healthRegen = 1.5f,
            armor = 0f,

            jumpCount = 1,
        };

        /// <summary>
        /// Renderers are matched by child name. Only SwordModel gets a material here, loaded from
        /// the bundle; the other two entries set none.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
                new CustomRendererInfo
                {
                    childName = "SwordModel",
                    material = Materials.LoadMaterial(assetBundle, "matHenry")
                },
                new CustomRendererInfo
                {
                    childName = "GunModel"
                },
                new CustomRendererInfo
                {
                    childName = "Model"
                }
        };

        /// <summary>
        /// Reads SpartanUnlockables.characterUnlockableDef. SpartanUnlockables.Init assigns only
        /// the mastery unlockable and never this field.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => SpartanUnlockables.characterUnlockableDef;

        public override ItemDisplaysBase itemDisplays => new SpartanItemDisplays();

        /// <summary>
        /// Protected setters let the base class fill these references. Every step after
        /// base.InitializeCharacter reads bodyPrefab or prefabCharacterModel.
        /// </summary>
        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }

        public override CharacterBody prefabCharacterBody { get; protected set; }

        public override GameObject characterModelObject { get; protected set; }

        public override CharacterModel prefabCharacterModel { get; protected set; }

        public override GameObject displayPrefab { get; protected set; }


        public override void Initialize()
        {
            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            // Runs before the base step. It loads the mastery icon through
            // SpartanSurvivor.instance.assetBundle, so the bundle must already be set at this
            // point.
            SpartanUnlockables.Init();

            //need the character unlockable before you initialize the survivordef

            base.InitializeCharacter();

            // These registrations come before the hooks. AddHooks at the end subscribes a handler
            // that reads SpartanBuffs.armorBuff, which SpartanBuffs.Init fills from the bundle.
            SpartanConfig.Init();
            SpartanStates.Init();
            SpartanTokens.Init();
            SpartanSkillSummaries.Init();
            SpartanAssets.Init(assetBundle);
            SpartanBuffs.Init(assetBundle);

            // State machines are rebuilt before the skills, so the Body and Weapon names used by
            // the skill definitions exist on the prefab.
            InitializeEntityStateMachines();
            InitializeSkills();
            // Apply reports whether the Spartan visual could be set up on the body model. Only
            // when it succeeds is the thrown spear updated and the same setup tried on the
            // character-select display.
            bool visualReady = SpartanVisualSetup.Apply(prefabCharacterModel);
            if (visualReady) SpartanVisualSetup.UpdateThrownSpear(prefabCharacterModel);
            // displayPrefab may be missing, hence the check. The display gets a SpartanDisplayPose
            // only when its own Apply succeeds and an idle clip exists.
            if (visualReady && displayPrefab)
            {
                var displayModel = displayPrefab.GetComponent<CharacterModel>();
                if (SpartanVisualSetup.Apply(displayModel) && SpartanVisualSetup.displayIdleClip)
                {
                    displayModel.gameObject.AddComponent<SpartanDisplayPose>().poseClip = SpartanVisualSetup.displayIdleClip;
                }
            }

            // Skins come after the visual setup. The default skin therefore takes
            // baseRendererInfos as they stand after any changes Apply made.
            InitializeSkins();

            InitializeCharacterMaster();

            AdditionalBodySetup();

            // Last step. It subscribes static events, so each call to InitializeCharacter adds the
            // stats handler once more.
            AddHooks();
        }

        //set up the additional body prefab stuff
        private void AdditionalBodySetup()
        {
            // Adds the hitbox group and the runtime components that skill states fetch. For
            // example, ForSparta.OnEnter finds the SpartanFallTracker with GetComponent and skips
            // ProtectLanding if it is absent.
            AddHitboxes();
            bodyPrefab.AddComponent<SpartanWeaponComponent>();
            bodyPrefab.AddComponent<SpartanFallTracker>();
            bodyPrefab.AddComponent<ChargeCollisionPass>();
            bodyPrefab.AddComponent<SpartaPrimaryOverride>();
            bodyPrefab.AddComponent<AegisPassive>();
            // Find returns a Transform, and Unity's bool conversion tests it for null. Exactly one
            // spear component is added: SpartanModelSpearStock when the SpartanVisual child
            // exists, otherwise CarriedSpears.
            bool spearVisualReady = prefabCharacterModel.transform.Find("SpartanVisual");
            if (spearVisualReady) bodyPrefab.AddComponent<SpartanModelSpearStock>();
            else bodyPrefab.AddComponent<CarriedSpears>();
            bodyPrefab.AddComponent<BashRechargeQueue>();
        }

        public void AddHitboxes()
        {
            // Builds a hitbox group named SwordGroup from the model's SwordHitbox child.
            Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", "SwordHitbox");
        }

        public override void InitializeEntityStateMachines()
        {
            // Clears the template's machines so only the three below remain. Body uses
            // GenericCharacterMain as its main state and SpawnTeleporterState when spawning.
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main "Body" state machine has some special properties
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(EntityStates.GenericCharacterMain), typeof(EntityStates.SpawnTeleporterState));

            // Weapon hosts the spear throw, bash and confirm definitions, so those run alongside
            // movement instead of replacing the Body state.
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        public override void InitializeSkills()
        {
            // Removes every GenericSkill from the template. Each Add method below then creates its
            // own slot and family before adding a definition.
            Skills.ClearGenericSkills(bodyPrefab);
            //add our own
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtiitySkills();
            AddSpecialSkills();
        }

        private void AddPassiveSkill()
        {
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = SPARTAN_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = SPARTAN_PREFIX + "PASSIVE_DESCRIPTION",
                icon = SpartanSkillIcons.Get("aegis", assetBundle.LoadAsset<Sprite>("texPassiveIcon")),
            };
        }

        private void AddPrimarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);
            // Three spears, one regained every 1.5 s. Holding the button keeps throwing because
            // mustKeyPress is false. Throwing does not restart the recharge timer, and assigning
            // the skill fills all three stocks.
            SkillDef primarySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanSpearThrow",
                skillNameToken = SpartanSurvivor.SPARTAN_PREFIX + "PRIMARY_SPEAR_NAME",
                skillDescriptionToken = SpartanSurvivor.SPARTAN_PREFIX + "PRIMARY_SPEAR_DESCRIPTION",
                skillIcon = SpartanSkillIcons.Get("spear", assetBundle.LoadAsset<Sprite>("texPrimaryIcon")),
                activationState = new SerializableEntityStateType(typeof(SpearThrow)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseMaxStock = 3,
                baseRechargeInterval = 1.5f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                beginSkillCooldownOnSkillEnd = false,
                fullRestockOnAssign = true,
                mustKeyPress = false,
                cancelSprintingOnActivation = true,
                canceledFromSprinting = false,
                keywordTokens = new string[] { }
            });
            // Lets attack speed shorten the restock with a multiplier of 2.0. This is the "double
            // strength" in the primary description token.
            primarySkillDef.attackSpeedBuffsRestockSpeed = true;
            primarySkillDef.attackSpeedBuffsRestockSpeed_Multiplier = 2.0f;
            Skills.AddPrimarySkills(bodyPrefab, primarySkillDef);
            // Costs no stock (requiredStock and stockToConsume are 0) and has no recharge, so it
            // can be used whenever it is the active skill. It enters ForSpartaConfirm on Weapon at
            // PrioritySkill and needs a fresh key press each time.
            spartaConfirmSkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanConfirmSparta",
                skillNameToken = SpartanSurvivor.SPARTAN_PREFIX + "SPARTA_CONFIRM_NAME",
                skillDescriptionToken = SpartanSurvivor.SPARTAN_PREFIX + "SPARTA_CONFIRM_DESCRIPTION",
                skillIcon = SpartanSkillIcons.Get("for-sparta", assetBundle.LoadAsset<Sprite>("texSpecialIcon")),
                activationState = new SerializableEntityStateType(typeof(ForSpartaConfirm)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseMaxStock = 1,
                baseRechargeInterval = 0f,
                requiredStock = 0,
                stockToConsume = 0,
                rechargeStock = 1,
                fullRestockOnAssign = false,
                mustKeyPress = true,
                isCombatSkill = false,
                cancelSprintingOnActivation = false
            });
        }

        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);
            // One charge on a 5 s recharge that starts at activation. Using it cancels sprinting,
            // and it needs a fresh press.
            SkillDef secondarySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanShieldBash",
                skillNameToken = SpartanSurvivor.SPARTAN_PREFIX + "SECONDARY_BASH_NAME",
                skillDescriptionToken = SpartanSurvivor.SPARTAN_PREFIX + "SECONDARY_BASH_DESCRIPTION",
                skillIcon = SpartanSkillIcons.Get("shield-bash", assetBundle.LoadAsset<Sprite>("texSecondaryIcon")),
                activationState = new SerializableEntityStateType(typeof(ShieldBash)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseMaxStock = 1,
                baseRechargeInterval = 5f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                resetCooldownTimerOnUse = false,
                beginSkillCooldownOnSkillEnd = false,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,
                keywordTokens = new string[] { }
            });

            Skills.AddSecondarySkills(bodyPrefab, secondarySkillDef);
        }

        private void AddUtiitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);
            // Runs on the Body machine, so ShieldAdvance takes the place of normal movement
            // control. Charge and Slam both come from this single definition, so they share its
            // two stocks at 7 s each. Sprint is forced for the state's duration and not cancelled
            // on activation.
            SkillDef utilitySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanShieldAdvance",
                skillNameToken = SpartanSurvivor.SPARTAN_PREFIX + "UTILITY_ADVANCE_NAME",
                skillDescriptionToken = SpartanSurvivor.SPARTAN_PREFIX + "UTILITY_ADVANCE_DESCRIPTION",
                skillIcon = SpartanSkillIcons.Get("charge-slam", assetBundle.LoadAsset<Sprite>("texUtilityIcon")),
                activationState = new SerializableEntityStateType(typeof(ShieldAdvance)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 7f,
                baseMaxStock = 2,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                beginSkillCooldownOnSkillEnd = false,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true
            });

            Skills.AddUtilitySkills(bodyPrefab, utilitySkillDef);
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);
            // Also on the Body machine, entering ForSparta. It has one stock on a 30 s recharge,
            // and the cooldown starts at activation rather than when the dive ends.
            SkillDef specialSkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanForSparta",
                skillNameToken = SpartanSurvivor.SPARTAN_PREFIX + "SPECIAL_SPARTA_NAME",
                skillDescriptionToken = SpartanSurvivor.SPARTAN_PREFIX + "SPECIAL_SPARTA_DESCRIPTION",
                skillIcon = SpartanSkillIcons.Get("for-sparta", assetBundle.LoadAsset<Sprite>("texSpecialIcon")),
                activationState = new SerializableEntityStateType(typeof(ForSparta)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseMaxStock = 1,
                baseRechargeInterval = 30f,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                resetCooldownTimerOnUse = false,
                beginSkillCooldownOnSkillEnd = false,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = false
            });

            Skills.AddSpecialSkills(bodyPrefab, specialSkillDef);
        }

        public override void InitializeSkins()
        {
            // The controller ends up with one skin, built from the model's base renderer infos as
            // they are read at this point.
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            ChildLocator childLocator = prefabCharacterModel.GetComponent<ChildLocator>();

            CharacterModel.RendererInfo[] defaultRendererinfos = prefabCharacterModel.baseRendererInfos;

            List<SkinDef> skins = new List<SkinDef>();

            #region DefaultSkin
            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN",
                assetBundle.LoadAsset<Sprite>("texMainSkin"),
                defaultRendererinfos,
                prefabCharacterModel.gameObject,
                null);
            #endregion

            skins.Add(defaultSkin);

            skinController.skins = skins.ToArray();
        }

        public override void InitializeCharacterMaster()
        {
            // Builds the AI master named by masterName from the finished body prefab.
            SpartanAI.Init(bodyPrefab, masterName);
        }
        private void AddHooks()
        {
            // SpartanAegis, BashRechargeQueue and ShieldWallArena each install their own handlers.
            // The stats handler joins RecalculateStatsAPI's global event, so it runs for every
            // body, not only the Spartan.
            SpartanAegis.Init();
            BashRechargeQueue.Init();
            ShieldWallArena.Init();
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        /// <summary>
        /// Adds a flat 300 armor while the buff is present, whatever its stack count, because
        /// HasBuff returns only true or false. For example, base armor 0 becomes 300, the figure
        /// the Roll description quotes.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(SpartanBuffs.armorBuff))
            {
                args.armorAdd += 300f;
            }
        }
    }
}
