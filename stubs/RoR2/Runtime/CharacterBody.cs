// Stand-in for the game (RoR2): the character body — stats from base/level values, buffs and stat hooks.
using System;
using System.Collections.Generic;
using R2API;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public partial class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public Sprite iconSprite;
    }

    public static partial class RoR2Content
    {
        public static partial class Buffs
        {
            // Armor -20 while present (applied by CharacterBody.RecalculateStats).
            public static BuffDef Pulverized = NewBuff("bdPulverized", true);

            static BuffDef NewBuff(string name, bool debuff)
            {
                BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
                buff.name = name;
                buff.isDebuff = debuff;
                return buff;
            }
        }
    }

    public partial class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0,
            IgnoreFallDamage = 1u << 0
        }

        class TimedBuff
        {
            public BuffDef buffDef;
            public float timer;
        }

        static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instancesList;

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public BodyIndex bodyIndex = BodyIndex.None;
        public Transform aimOriginTransform;
        public Transform coreTransform;
        public BodyFlags bodyFlags;
        public GameObject masterObject;
        bool _isPlayerControlled;

        public float baseMaxHealth = 100f;
        public float baseRegen = 1f;
        public float baseMaxShield;
        public float baseMoveSpeed = 7f;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float baseArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float levelMaxHealth;
        public float levelRegen;
        public float levelMaxShield;
        public float levelMoveSpeed;
        public float levelJumpPower;
        public float levelDamage;
        public float levelAttackSpeed;
        public float levelCrit;
        public float levelArmor;

        float _level = 1f;
        bool _isSprinting;
        bool statsComputed;
        Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        List<TimedBuff> timedBuffs = new List<TimedBuff>();

        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float maxShield { get; set; }
        public float moveSpeed { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public int maxJumpCount { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float critMultiplier { get; set; } = 2f;
        public float armor { get; set; }
        public float maxBarrier { get; set; }
        public float barrierDecayRate { get; set; }
        public float cooldownScale { get; set; } = 1f;
        public float flatCooldownReduction { get; set; }

        public GameObject defaultCrosshairPrefab
        {
            get => _defaultCrosshairPrefab;
            set => _defaultCrosshairPrefab = value;
        }

        public float level
        {
            get => _level;
            set
            {
                if (_level == value) return;
                _level = value;
                RecalculateStats();
            }
        }

        public bool isSprinting
        {
            get => _isSprinting;
            set
            {
                if (_isSprinting == value) return;
                _isSprinting = value;
                RecalculateStats();
            }
        }

        public bool isPlayerControlled
        {
            get => _isPlayerControlled;
            set => _isPlayerControlled = value;
        }

        public CharacterMaster master
        {
            get => masterObject ? masterObject.GetComponent<CharacterMaster>() : null;
            set => masterObject = value ? value.gameObject : null;
        }

        // Component links, resolved on the body's object and cached.
        HealthComponent _healthComponent;
        TeamComponent _teamComponent;
        InputBankTest _inputBank;
        SkillLocator _skillLocator;
        CharacterMotor _characterMotor;
        CharacterDirection _characterDirection;
        ModelLocator _modelLocator;
        Rigidbody _rigidbody;

        T Link<T>(ref T cache) where T : Component
        {
            if (!cache) cache = GetComponent<T>();
            return cache;
        }

        public HealthComponent healthComponent => Link(ref _healthComponent);
        public TeamComponent teamComponent => Link(ref _teamComponent);
        public InputBankTest inputBank => Link(ref _inputBank);
        public SkillLocator skillLocator => Link(ref _skillLocator);
        public CharacterMotor characterMotor => Link(ref _characterMotor);
        public CharacterDirection characterDirection => Link(ref _characterDirection);
        public ModelLocator modelLocator => Link(ref _modelLocator);
        public Rigidbody rigidbody => Link(ref _rigidbody);

        public HurtBox mainHurtBox
        {
            get
            {
                Transform model = modelLocator ? modelLocator.modelTransform : null;
                HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
                if (group && group.mainHurtBox) return group.mainHurtBox;
                return GetComponentInChildren<HurtBox>();
            }
        }

        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;

        public Vector3 footPosition
        {
            get
            {
                CharacterMotor motor = characterMotor;
                return motor ? motor.footPosition : transform.position;
            }
        }

        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

        public float radius
        {
            get
            {
                CharacterMotor motor = characterMotor;
                return motor && motor.capsuleCollider ? motor.capsuleCollider.radius : 1f;
            }
        }

        protected virtual void Awake()
        {
            // Per-instance buff lists (a copied prefab must not share them).
            buffs = new Dictionary<BuffDef, int>(buffs);
            timedBuffs = new List<TimedBuff>();
            RecalculateStats();
        }

        protected virtual void OnEnable()
        {
            if (!instancesList.Contains(this)) instancesList.Add(this);
        }

        protected virtual void OnDisable()
        {
            instancesList.Remove(this);
        }

        protected virtual void Start()
        {
            RecalculateStats();
        }

        protected virtual void FixedUpdate()
        {
            if (timedBuffs.Count == 0) return;
            float dt = Time.fixedDeltaTime;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timed = timedBuffs[i];
                timed.timer -= dt;
                if (timed.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(timed.buffDef);
                }
            }
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (!buffDef) return;
            buffs.TryGetValue(buffDef, out int count);
            buffs[buffDef] = buffDef.canStack ? count + 1 : 1;
            RecalculateStats();
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (!buffDef || !buffs.TryGetValue(buffDef, out int count)) return;
            if (count <= 1) buffs.Remove(buffDef);
            else buffs[buffDef] = count - 1;
            RecalculateStats();
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            if (!buffDef.canStack)
            {
                foreach (TimedBuff timed in timedBuffs)
                {
                    if (timed.buffDef != buffDef) continue;
                    timed.timer = Mathf.Max(timed.timer, duration);
                    return;
                }
                if (HasBuff(buffDef))
                    return;
            }
            timedBuffs.Add(new TimedBuff { buffDef = buffDef, timer = duration });
            AddBuff(buffDef);
        }

        public bool HasBuff(BuffDef buffDef) => buffDef && buffs.ContainsKey(buffDef);

        // Stand-in: the buffs on the body with their stack counts.
        public IReadOnlyDictionary<BuffDef, int> buffCounts => buffs;

        // Stand-in: seconds left on the longest timed stack of a buff (0 if none).
        public float GetBuffTimeLeft(BuffDef buffDef)
        {
            float left = 0f;
            foreach (TimedBuff timed in timedBuffs)
                if (timed.buffDef == buffDef) left = Mathf.Max(left, timed.timer);
            return left;
        }

        /// <summary>
        /// Stats come only from base and level values, the RecalculateStatsAPI hook arguments and
        /// the Pulverized buff; unlike in the game, no items or other buffs change them here.
        /// </summary>
        public void RecalculateStats()
        {
            float levelBonus = _level - 1f;
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Raise(this);

            float oldMaxHealth = maxHealth;
            maxHealth = Mathf.Max(1f, (baseMaxHealth + levelMaxHealth * levelBonus + args.baseHealthAdd) * (1f + args.healthMultAdd));
            maxShield = Mathf.Max(0f, (baseMaxShield + levelMaxShield * levelBonus + args.baseShieldAdd) * (1f + args.shieldMultAdd));
            regen = (baseRegen + levelRegen * levelBonus + args.baseRegenAdd) * (1f + args.regenMultAdd);

            float speed = (baseMoveSpeed + levelMoveSpeed * levelBonus + args.baseMoveSpeedAdd) * (1f + args.moveSpeedMultAdd)
                / (1f + args.moveSpeedReductionMultAdd);
            if (_isSprinting) speed *= sprintingSpeedMultiplier;
            moveSpeed = args.moveSpeedRootCount > 0 ? 0f : speed;
            acceleration = baseAcceleration * (baseMoveSpeed > 0f ? moveSpeed / baseMoveSpeed : 1f);
            jumpPower = (baseJumpPower + levelJumpPower * levelBonus + args.baseJumpPowerAdd) * (1f + args.jumpPowerMultAdd);
            maxJumpCount = baseJumpCount + args.jumpCountAdd;

            damage = (baseDamage + levelDamage * levelBonus + args.baseDamageAdd) * (1f + args.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * levelBonus + args.baseAttackSpeedAdd) * (1f + args.attackSpeedMultAdd)
                / (1f + args.attackSpeedReductionMultAdd);
            crit = baseCrit + levelCrit * levelBonus + args.critAdd;
            critMultiplier = 2f + args.critDamageMultAdd;

            float armorValue = baseArmor + levelArmor * levelBonus + args.armorAdd;
            if (HasBuff(RoR2Content.Buffs.Pulverized)) armorValue -= 60f;
            armor = armorValue * (1f + args.armorMultAdd);

            cooldownScale = Mathf.Max(0f, 1f + args.cooldownMultAdd);
            flatCooldownReduction = args.cooldownReductionAdd;

            maxBarrier = maxHealth + maxShield;
            barrierDecayRate = maxBarrier / 30f * args.barrierDecayMult;

            HealthComponent health = healthComponent;
            if (health) health.OnStatsRecalculated(statsComputed ? oldMaxHealth : -1f);
            statsComputed = true;
        }

        /// <summary>
        /// Empty in this stub; in the game, it keeps the body turned toward its aim direction for
        /// the given time.
        /// </summary>
        public void SetAimTimer(float duration)
        {
        }

        /// <summary>
        /// Empty in this stub, so activating a skill triggers none of the game's on-skill-activated
        /// item effects or events.
        /// </summary>
        public void OnSkillActivated(GenericSkill skill)
        {
        }
    }
}
