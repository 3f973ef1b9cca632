/*
 * Defines the Spartan as a playable survivor: the base setup provides the body and model prefabs,
 * and InitializeCharacter then runs a fixed sequence of steps on them. It registers states, text,
 * assets and buffs, then builds the state machines and four skill slots whose definitions run in
 * those machines. It then applies custom visuals to the body and display models, creates the skin
 * and AI, attaches runtime components and subscribes hooks. Most steps use prefab properties set
 * by base.InitializeCharacter, and a stat hook adds 300 armor while the armor buff is present.
 */
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SpartanMod.Modules;
using SpartanMod.Modules.Characters;
using SpartanMod.Survivors.Spartan.Components;
using SpartanMod.Survivors.Spartan.SkillStates;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan
{
    public class SpartanSurvivor : SurvivorBase<SpartanSurvivor>
    {
        /// <summary>
        /// This is the shared prefix for every language key. SpartanTokens builds its keys from the
        /// same constant, so the tokens named here resolve to the strings registered there.
        /// </summary>
        public const string SPARTAN_PREFIX = "INSANITY_SPARTAN_";

        public override string assetBundleName => "spartanspearassets";
        public override string bodyName => "SpartanBody";
        public override string masterName => "SpartanMonsterMaster";
        public override string modelPrefabName => "mdlHenry";
        public override string displayPrefabName => "HenryDisplay";
        public override string survivorTokenPrefix => SPARTAN_PREFIX;

        /// <summary>
        /// Because this is an expression-bodied property, each read builds a new BodyInfo and loads
        /// the portrait and icon texture again.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = SPARTAN_PREFIX + "NAME",
            subtitleNameToken = SPARTAN_PREFIX + "SUBTITLE",

            characterPortrait = Components.SpartanPortrait.Get(assetBundle.LoadAsset<Texture>("texHenryIcon")),
            bodyColor = Color.white,
            sortPosition = 100,

            crosshair = Modules.Asset.LoadCrosshair("Standard"),
            podPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 110f,
            healthRegen = 1.5f,
            armor = 0f,

            jumpCount = 1,
        };

        /// <summary>
        /// Each read builds a new array. Only the sword renderer is given an explicit material, and
        /// the other two entries leave their material unset.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
                new CustomRendererInfo
                {
                    childName = "SwordModel",
                    material = Modules.Materials.LoadMaterial(assetBundle, "matHenry")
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
        /// This reads the static field at the time of access, so it returns whatever
        /// SpartanUnlockables.Init stored.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => SpartanUnlockables.characterUnlockableDef;

        public override ItemDisplaysBase itemDisplays => new SpartanItemDisplays();

        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }
        /// <summary>
        /// The confirm skill is built in AddPrimarySkills but is not added to any skill family in
        /// this class. It is kept here for other code to reach.
        /// </summary>
        public static SkillDef spartaConfirmSkillDef;

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            //need the character unlockable before you initialize the survivordef
            SpartanUnlockables.Init();

            // Every later step dereferences bodyPrefab, prefabCharacterModel, displayPrefab or
            // assetBundle, so this call has to come before them.
            base.InitializeCharacter();

            SpartanConfig.Init();

            SpartanStates.Init();
            SpartanTokens.Init();
            SpartanSkillSummaries.Init();

            // This passes the loaded bundle to the asset and buff setup.
            SpartanAssets.Init(assetBundle);
            SpartanBuffs.Init(assetBundle);

            // The state machines are created before the skills because the skill definitions name
            // the "Weapon" and "Body" machines as their activation machines.
            InitializeEntityStateMachines();
            InitializeSkills();
            // Apply returns whether the custom visual was set up. Only then is the thrown spear
            // updated and the display model processed.
            bool spartanVisualApplied = SpartanVisualSetup.Apply(prefabCharacterModel);
            if (spartanVisualApplied)
                SpartanVisualSetup.UpdateThrownSpear(prefabCharacterModel);
            if (spartanVisualApplied && displayPrefab)
            {
                CharacterModel displayCharacterModel = displayPrefab.GetComponent<CharacterModel>();
                // The display model gets the pose component only if its own Apply succeeds and a
                // charge-brace clip was loaded. The clip is assigned to the component as it is
                // added.
                if (SpartanVisualSetup.Apply(displayCharacterModel) && SpartanVisualSetup.chargeBraceClip)
                    displayCharacterModel.gameObject.AddComponent<SpartanDisplayPose>().poseClip = SpartanVisualSetup.chargeBraceClip;
            }

            // InitializeSkins reads the model's baseRendererInfos when it is called, so it runs
            // after the visual setup has worked on the model.
            InitializeSkins();

            InitializeCharacterMaster();

            AdditionalBodySetup();

            // The hooks are subscribed last. A second run would add a second subscription to the
            // static stats event, so this sequence must run only once.
            AddHooks();
        }

        private void AdditionalBodySetup()
        {
            AddHitboxes();
            bodyPrefab.AddComponent<SpartanWeaponComponent>();
            bodyPrefab.AddComponent<SpartanFallTracker>();
            bodyPrefab.AddComponent<ChargeCollisionPass>();
            bodyPrefab.AddComponent<SpartaPrimaryOverride>();
            bodyPrefab.AddComponent<AegisPassive>();
            // Exactly one spear-stock component is added. The choice depends on whether the
            // character model has an immediate child named "SpartanVisual".
            if (prefabCharacterModel.transform.Find("SpartanVisual"))
                bodyPrefab.AddComponent<SpartanModelSpearStock>();
            else
                bodyPrefab.AddComponent<CarriedSpears>();
            bodyPrefab.AddComponent<BashRechargeQueue>();
        }

        public void AddHitboxes()
        {
            // This creates the "SwordGroup" hitbox group from the "SwordHitbox" object on the
            // character model.
            Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", "SwordHitbox");
        }

        public override void InitializeEntityStateMachines()
        {
            //clear existing state machines from your cloned body (probably commando)
            //omit all this if you want to just keep theirs
            Modules.Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main "Body" state machine has some special properties
            Modules.Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(GenericCharacterMain), typeof(SpawnTeleporterState));

            // The spear, confirm and Bash skills run in "Weapon". None of the skill definitions
            // here use "Weapon2".
            Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        public override void InitializeSkills()
        {
            //remove the genericskills from the commando body we cloned
            Skills.ClearGenericSkills(bodyPrefab);
            //add our own
            AddPassiveSkill();
            // Each Add method creates its slot's GenericSkill and family before adding definitions
            // to it.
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
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // The spear holds 3 stock, regains 1 stock every 1.5 seconds and spends 1 per throw.
            // Because mustKeyPress is false, holding the button can keep firing, and throwing does
            // not cancel sprint.
            SkillDef primarySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanSpearThrow",
                skillNameToken = SPARTAN_PREFIX + "PRIMARY_SPEAR_NAME",
                skillDescriptionToken = SPARTAN_PREFIX + "PRIMARY_SPEAR_DESCRIPTION",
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
                cancelSprintingOnActivation = false,
                keywordTokens = new string[] { "KEYWORD_AGILE" }
            });
            // Attack speed speeds up spear restocking with a multiplier of 2. This matches the
            // "double strength" claim in the description text.
            primarySkillDef.attackSpeedBuffsRestockSpeed = true;
            primarySkillDef.attackSpeedBuffsRestockSpeed_Multiplier = 2f;

            Skills.AddPrimarySkills(bodyPrefab, primarySkillDef);

            // requiredStock and stockToConsume are both 0, so confirming never depends on stock or
            // spends it. mustKeyPress means only a fresh press triggers it, and its priority is
            // PrioritySkill, which is above the spear's Skill level.
            spartaConfirmSkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanConfirmSparta",
                skillNameToken = SPARTAN_PREFIX + "SPARTA_CONFIRM_NAME",
                skillDescriptionToken = SPARTAN_PREFIX + "SPARTA_CONFIRM_DESCRIPTION",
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
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            // Bash holds one charge on a 5-second recharge, cancels sprint when used, and needs a
            // fresh key press.
            SkillDef secondarySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanShieldBash",
                skillNameToken = SPARTAN_PREFIX + "SECONDARY_BASH_NAME",
                skillDescriptionToken = SPARTAN_PREFIX + "SECONDARY_BASH_DESCRIPTION",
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
                keywordTokens = new string[] {}
            });

            Skills.AddSecondarySkills(bodyPrefab, secondarySkillDef);
        }

        private void AddUtiitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            // This skill runs in the "Body" machine, so it replaces the main movement state while
            // active rather than running next to it. Sprint is forced during the state and does
            // not cancel it. It holds 2 charges and regains one every 7 seconds.
            SkillDef utilitySkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanShieldAdvance",
                skillNameToken = SPARTAN_PREFIX + "UTILITY_ADVANCE_NAME",
                skillDescriptionToken = SPARTAN_PREFIX + "UTILITY_ADVANCE_DESCRIPTION",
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
                forceSprintDuringState = true,
            });

            Skills.AddUtilitySkills(bodyPrefab, utilitySkillDef);
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
            // This skill also runs in "Body" and starts with the ForSparta leap. It has one charge
            // and a 30-second recharge.
            SkillDef specialSkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SpartanForSparta",
                skillNameToken = SPARTAN_PREFIX + "SPECIAL_SPARTA_NAME",
                skillDescriptionToken = SPARTAN_PREFIX + "SPECIAL_SPARTA_DESCRIPTION",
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
                cancelSprintingOnActivation = false,
            });

            Skills.AddSpecialSkills(bodyPrefab, specialSkillDef);
        }

        public override void InitializeSkins()
        {
            // The skin controller is added to the prefab model and its ChildLocator is read.
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            ChildLocator childLocator = prefabCharacterModel.GetComponent<ChildLocator>();

            CharacterModel.RendererInfo[] defaultRendererinfos = prefabCharacterModel.baseRendererInfos;

            // Only the default skin is built, so the controller receives a single-entry array.
            System.Collections.Generic.List<SkinDef> skins = new System.Collections.Generic.List<SkinDef>();

            #region DefaultSkin
            //this creates a SkinDef with all default fields
            SkinDef defaultSkin = Modules.Skins.CreateSkinDef("DEFAULT_SKIN",
                assetBundle.LoadAsset<Sprite>("texMainSkin"),
                defaultRendererinfos,
                prefabCharacterModel.gameObject);

            //add new skindef to our list of skindefs. this is what we'll be passing to the SkinController
            skins.Add(defaultSkin);
            #endregion

            skinController.skins = skins.ToArray();
        }

        public override void InitializeCharacterMaster()
        {
            // The AI master is created from the body prefab under masterName.
            SpartanAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            SpartanAegis.Init();
            SpartanGaitSpeed.Initialize();
            Spartan.Components.BashRechargeQueue.Init();
            Spartan.Components.ShieldWallArena.Init();
            // This stat handler runs on every stat recalculation for every body, not only
            // Spartans.
            R2API.RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            // While the armor buff is present, 300 is added to flat armor. With this body's base
            // armor of 0, a buffed Spartan has 300 armor before other sources.
            if (sender.HasBuff(SpartanBuffs.armorBuff))
            {
                args.armorAdd += 300f;
            }
        }
    }
}
