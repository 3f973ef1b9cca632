// Stand-in for the game (RoR2): the game's own content the mod loads by name, as blank placeholder prefabs built in
// code (resource paths, addressable keys, the area indicator), a plain monster, flat ground, and the resource lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    // The game's old resource folders: a registry filled with the placeholders.
    public static partial class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, UnityEngine.Object> registry = new Dictionary<string, UnityEngine.Object>();

        public static void Register(string path, UnityEngine.Object asset) => registry[path] = asset;

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            GamePlaceholders.EnsureBuilt();
            return registry.TryGetValue(path, out UnityEngine.Object asset) ? asset as T : null;
        }

        public static IEnumerable<string> paths => registry.Keys;
    }

    public static partial class GamePlaceholders
    {
        public const string SurvivorBodyName = "CommandoBody";
        public const string MonsterBodyName = "LemurianBody";
        public const string MonsterMasterName = "LemurianMaster";

        private static bool built;
        public static GameObject commandoBody, commandoMonsterMaster, lemurianBody, lemurianMaster, survivorPod, standardCrosshair;
        public static SurvivorDef commandoSurvivor;
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();

        // Builds and registers every placeholder once (before any plug-in loads).
        public static void EnsureBuilt()
        {
            if (built)
            {
                return;
            }
            built = true;
            commandoBody = BuildBody(SurvivorBodyName, "COMMANDO_BODY", 110f, 1f, 7f, "CommandoBodyFirePistol", 4, 1f);
            lemurianBody = BuildBody(MonsterBodyName, "LEMURIAN_BODY", 80f, 0f, 6f, "LemurianBodyFireBullet", 1, 1f);
            commandoMonsterMaster = BuildMaster("CommandoMonsterMaster", commandoBody);
            lemurianMaster = BuildMaster(MonsterMasterName, lemurianBody);
            survivorPod = Prefab("SurvivorPod");
            survivorPod.AddComponent<NetworkIdentity>();
            standardCrosshair = Prefab("StandardCrosshair");
            LegacyResourcesAPI.Register("Prefabs/CharacterBodies/" + SurvivorBodyName, commandoBody);
            LegacyResourcesAPI.Register("Prefabs/CharacterBodies/" + MonsterBodyName, lemurianBody);
            LegacyResourcesAPI.Register("Prefabs/CharacterMasters/CommandoMonsterMaster", commandoMonsterMaster);
            LegacyResourcesAPI.Register("Prefabs/CharacterMasters/" + MonsterMasterName, lemurianMaster);
            LegacyResourcesAPI.Register("Prefabs/NetworkedObjects/SurvivorPod", survivorPod);
            LegacyResourcesAPI.Register("Prefabs/Crosshair/StandardCrosshair", standardCrosshair);

            commandoSurvivor = ScriptableObject.CreateInstance<SurvivorDef>();
            commandoSurvivor.name = commandoSurvivor.cachedName = "Commando";
            commandoSurvivor.bodyPrefab = commandoBody;
            commandoSurvivor.displayNameToken = "COMMANDO_BODY_NAME";
            commandoSurvivor.descriptionToken = "COMMANDO_DESCRIPTION";
            commandoSurvivor.primaryColor = new Color(0.93f, 0.77f, 0.42f);
            commandoSurvivor.desiredSortPosition = 1f;

            Addressables.Register("RoR2/Base/Brother/BrotherSwing1.prefab", BuildBrotherSwing());
            Addressables.Register("RoR2/Base/Brother/BrotherSunderWaveGhost.prefab", BuildSunderWaveGhost());
            Addressables.Register("RoR2/Base/Brother/BrotherSlamImpact.prefab", BuildSlamImpact());
            GameObject indicator = Prefab("HuntressArrowRainIndicator");
            AddMesh(indicator, "matArrowRainIndicator");
            EntityStates.Huntress.ArrowRain.areaIndicatorPrefab = indicator;
        }

        // The game's own content pack (placeholder bodies, masters, survivor, skills, buffs, endings).
        internal static ContentPack BuildBaseContent()
        {
            EnsureBuilt();
            var pack = new ContentPack { identifier = "RoR2.BaseContent" };
            pack.bodyPrefabs.Add(new[] { commandoBody, lemurianBody });
            pack.masterPrefabs.Add(new[] { commandoMonsterMaster, lemurianMaster });
            pack.networkedObjectPrefabs.Add(survivorPod);
            pack.survivorDefs.Add(commandoSurvivor);
            pack.skillDefs.Add(skillDefs.ToArray());
            pack.skillFamilies.Add(skillFamilies.ToArray());
            pack.buffDefs.Add(typeof(RoR2Content.Buffs).GetFields().Select(f => f.GetValue(null)).OfType<BuffDef>().ToArray());
            pack.gameEndingDefs.Add(new[] { RoR2Content.GameEndings.MainEnding, RoR2Content.GameEndings.ObliterationEnding, RoR2Content.GameEndings.StandardLoss });
            pack.entityStateTypes.Add(new[] { typeof(GenericCharacterMain), typeof(Idle), typeof(EntityStates.Placeholder.FireBullet) });
            return pack;
        }

        // Flat ground for a run: a large box on the world layer whose top is at y = 0.
        public static GameObject CreateGround()
        {
            var ground = new GameObject("Ground");
            ground.layer = LayerIndex.world.intVal;
            ground.transform.position = new Vector3(0f, -5f, 0f);
            BoxCollider box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(2000f, 10f, 2000f);
            return ground;
        }

        // Where a body made from the prefab must be put for its feet to be at the point.
        public static Vector3 StandingPosition(GameObject bodyPrefab, Vector3 feet)
        {
            CharacterBody body = bodyPrefab ? bodyPrefab.GetComponent<CharacterBody>() : null;
            Vector3 offset = body ? bodyPrefab.transform.position - body.footPosition : Vector3.up;
            return feet + offset + Vector3.up * 0.01f;
        }

        private static GameObject Prefab(string name)
        {
            var gameObject = new GameObject(name);
            gameObject.MarkAsPrefab();
            return gameObject;
        }

        private static GameObject Child(GameObject parent, string name, int layer = 0)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.layer = layer;
            return child;
        }

        private static SkillDef Skill(string name, Type state, string machine, int stock, float recharge)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = name;
            def.skillNameToken = name.ToUpperInvariant() + "_NAME";
            def.skillDescriptionToken = name.ToUpperInvariant() + "_DESCRIPTION";
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            def.interruptPriority = InterruptPriority.Any;
            def.baseMaxStock = stock;
            def.baseRechargeInterval = recharge;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            def.fullRestockOnAssign = true;
            def.isCombatSkill = true;
            skillDefs.Add(def);
            return def;
        }

        private static GenericSkill SkillSlotWith(GameObject body, string slotName, SkillDef def)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = body.name + slotName + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            skillFamilies.Add(family);
            GenericSkill skill = body.AddComponent<GenericSkill>();
            skill.skillName = slotName;
            skill._skillFamily = family;
            return skill;
        }

        // A full survivor-like body: stats, health, team, motor and capsule, input, four skills, a model with a
        // hurtbox, "Body" and "Weapon" state machines and the components that drive them.
        private static GameObject BuildBody(string name, string tokenPrefix, float maxHealth, float regen, float moveSpeed,
            string primaryName, int primaryStock, float primaryRecharge)
        {
            GameObject body = Prefab(name);
            body.layer = LayerIndex.body.intVal;
            body.AddComponent<NetworkIdentity>();
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = tokenPrefix + "_NAME";
            characterBody.subtitleNameToken = tokenPrefix + "_SUBTITLE";
            characterBody.bodyColor = Color.white;
            characterBody.baseMaxHealth = maxHealth;
            characterBody.levelMaxHealth = maxHealth * 0.3f;
            characterBody.baseRegen = regen;
            characterBody.levelRegen = regen * 0.2f;
            characterBody.baseMoveSpeed = moveSpeed;
            characterBody.baseAcceleration = 80f;
            characterBody.baseJumpPower = 15f;
            characterBody.baseDamage = 12f;
            characterBody.levelDamage = 2.4f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseCrit = 1f;
            characterBody.baseArmor = 0f;
            characterBody.baseJumpCount = 1;
            characterBody.sprintingSpeedMultiplier = 1.45f;
            HealthComponent health = body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>();
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.82f;
            Rigidbody rigidbody = body.AddComponent<Rigidbody>();
            rigidbody.isKinematic = true;
            body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            CharacterMotor motor = body.AddComponent<CharacterMotor>();
            motor.mass = 100f;
            CharacterDirection direction = body.AddComponent<CharacterDirection>();
            body.AddComponent<InputBankTest>();
            SkillLocator locator = body.AddComponent<SkillLocator>();
            body.AddComponent<CameraTargetParams>();

            Type fire = typeof(EntityStates.Placeholder.FireBullet);
            locator.primary = SkillSlotWith(body, "Primary", Skill(primaryName, fire, "Weapon", primaryStock, primaryRecharge));
            locator.secondary = SkillSlotWith(body, "Secondary", Skill(name + "Secondary", fire, "Weapon", 1, 4f));
            locator.utility = SkillSlotWith(body, "Utility", Skill(name + "Utility", fire, "Weapon", 1, 6f));
            locator.special = SkillSlotWith(body, "Special", Skill(name + "Special", fire, "Weapon", 1, 10f));

            // The model stands on the body's feet, half the capsule's height below its centre.
            GameObject modelBase = Child(body, "ModelBase");
            modelBase.transform.localPosition = new Vector3(0f, -0.91f, 0f);
            GameObject model = Child(modelBase, "mdl" + name.Replace("Body", ""));
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            model.AddComponent<ChildLocator>();
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            GameObject hurtBoxObject = Child(model, "HurtBox", LayerIndex.entityPrecise.intVal);
            hurtBoxObject.transform.localPosition = new Vector3(0f, 0.91f, 0f);
            CapsuleCollider hurtCollider = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCollider.radius = 0.5f;
            hurtCollider.height = 1.82f;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            ModelLocator modelLocator = body.AddComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase.transform;
            direction.targetTransform = modelBase.transform;

            EntityStateMachine bodyMachine = body.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = body.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            body.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            CharacterDeathBehavior death = body.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weaponMachine };
            SetStateOnHurt hurt = body.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };
            return body;
        }

        // A master for the body with a plain AI: shoot when the primary is ready, close in, stop when close.
        private static GameObject BuildMaster(string name, GameObject bodyPrefab)
        {
            GameObject master = Prefab(name);
            master.AddComponent<NetworkIdentity>();
            CharacterMaster characterMaster = master.AddComponent<CharacterMaster>();
            characterMaster.bodyPrefab = bodyPrefab;
            characterMaster.teamIndex = TeamIndex.Monster;
            master.AddComponent<BaseAI>();
            Driver(master, "Shoot", SkillSlot.Primary, 0f, 40f, AISkillDriver.MovementType.ChaseMoveTarget);
            Driver(master, "Chase", SkillSlot.None, 3f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);
            Driver(master, "Stand", SkillSlot.None, 0f, 3f, AISkillDriver.MovementType.Stop);
            return master;
        }

        private static void Driver(GameObject master, string name, SkillSlot slot, float min, float max, AISkillDriver.MovementType movement)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.requireSkillReady = slot != SkillSlot.None;
            driver.minDistance = min;
            driver.maxDistance = max;
            driver.movementType = movement;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
        }

        private static Material FxMaterial(string name)
        {
            var material = new Material(Shader.Find("Hopoo Games/FX/Cloud Remap")) { name = name };
            material.SetColor("_TintColor", new Color(0.5f, 0.8f, 1f, 1f));
            material.SetTexture("_MainTex", new Texture2D(4, 4) { name = "tex" + name });
            return material;
        }

        private static Mesh QuadMesh(string name)
        {
            var mesh = new Mesh { name = name };
            mesh.vertices = new[] { new Vector3(-1f, 0f, -1f), new Vector3(1f, 0f, -1f), new Vector3(1f, 0f, 1f), new Vector3(-1f, 0f, 1f) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            return mesh;
        }

        private static void AddMesh(GameObject gameObject, string materialName)
        {
            gameObject.AddComponent<MeshFilter>().sharedMesh = QuadMesh(gameObject.name + "Mesh");
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = FxMaterial(materialName);
        }

        private static ParticleSystem Particles(GameObject parent, string name, bool meshRenderMode = false)
        {
            GameObject child = Child(parent, name);
            ParticleSystem particles = child.AddComponent<ParticleSystem>();
            ParticleSystemRenderer renderer = child.GetComponent<ParticleSystemRenderer>() ?? child.AddComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = FxMaterial("mat" + name.Replace(" ", ""));
            if (meshRenderMode)
            {
                renderer.mesh = QuadMesh(name.Replace(" ", "") + "Mesh");
            }
            ParticleSystem.MainModule main = particles.main;
            main.startColor = new Color(0.5f, 0.8f, 1f, 1f);
            main.startSize = 1f;
            return particles;
        }

        private static GameObject BuildBrotherSwing()
        {
            GameObject swing = Prefab("BrotherSwing1");
            swing.AddComponent<EffectComponent>();
            swing.AddComponent<VFXAttributes>();
            swing.AddComponent<ShakeEmitter>();
            Particles(swing, "SwingTrail", true);
            Child(swing, "Hitbox").AddComponent<BoxCollider>();
            Particles(swing, "Sparks");
            return swing;
        }

        private static GameObject BuildSunderWaveGhost()
        {
            GameObject wave = Prefab("BrotherSunderWaveGhost");
            wave.AddComponent<Projectile.ProjectileGhostController>();
            Child(wave, "Hitbox").AddComponent<BoxCollider>();
            GameObject size = Child(wave, "Size Parent");
            AddMesh(Child(size, "Wave"), "matBrotherSunderWave");
            Particles(size, "Spikes", true);
            Particles(size, "Dust");
            Particles(size, "Debris");
            Particles(size, "Water");
            return wave;
        }

        private static GameObject BuildSlamImpact()
        {
            GameObject impact = Prefab("BrotherSlamImpact");
            impact.AddComponent<EffectComponent>();
            impact.AddComponent<VFXAttributes>();
            impact.AddComponent<ShakeEmitter>();
            GameObject decal = Child(impact, "Decal");
            decal.AddComponent<ThreeEyedGames.Decal>().Material = FxMaterial("matBrotherSlamDecal");
            Particles(impact, "Sparks");
            Particles(impact, "Flash Lines");
            Particles(impact, "Dust");
            Particles(impact, "Debris");
            Child(impact, "Hitbox").AddComponent<SphereCollider>();
            return impact;
        }
    }
}

namespace ThreeEyedGames
{
    // Stand-in for the game's projected decal component (a material drawn onto the ground).
    public partial class Decal : MonoBehaviour
    {
        /// <summary>
        /// Here the component only holds the material and nothing is drawn, unlike the game's
        /// decal, which projects the material onto surfaces.
        /// </summary>
        public Material Material;
    }
}

namespace EntityStates.Placeholder
{
    // Stand-in skill state of the placeholder bodies: one bullet along the aim ray, then back to main.
    public partial class FireBullet : BaseState
    {
        public static float damageCoefficient = 1f;
        public static float baseDuration = 0.5f;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / Mathf.Max(0.01f, attackSpeedStat);
            Ray aimRay = GetAimRay();
            if (isAuthority)
            {
                new RoR2.BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    damage = damageCoefficient * damageStat,
                    force = 100f,
                    maxDistance = 200f,
                    procCoefficient = 1f,
                    isCrit = RollCrit(),
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
