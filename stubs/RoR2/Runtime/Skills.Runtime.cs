// Stand-in for the game (RoR2): skill slots — stock, recharge, restock (hookable), overrides and activation of the skill's state.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public partial class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Contextual,
            Replacement
        }

        class SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        class SavedState
        {
            public int stock;
            public float rechargeStopwatch;
        }

        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;
        public SkillDef baseSkill;
        public int bonusStockFromBody;

        SkillDef _skillDef;
        int _stock;
        public float rechargeStopwatch;
        List<SkillOverride> overrides = new List<SkillOverride>();
        Dictionary<SkillDef, SavedState> savedStates = new Dictionary<SkillDef, SavedState>();
        CharacterBody _characterBody;
        EntityStateMachine _stateMachine;
        SkillDef stateMachineFor;

        public SkillFamily skillFamily
        {
            get => _skillFamily;
            set => _skillFamily = value;
        }

        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;

        public SkillDef skillDef
        {
            get
            {
                EnsureAssigned();
                return _skillDef;
            }
        }

        bool assigned;

        public CharacterBody characterBody
        {
            get
            {
                if (!_characterBody) _characterBody = GetComponent<CharacterBody>();
                return _characterBody;
            }
        }

        public int stock
        {
            get
            {
                EnsureAssigned();
                return _stock;
            }
            set => _stock = Mathf.Max(0, value);
        }

        public int maxStock => (skillDef ? skillDef.baseMaxStock : 1) + bonusStockFromBody;
        public int rechargeStock => skillDef ? skillDef.rechargeStock : 1;
        public int requiredStock => skillDef ? skillDef.requiredStock : 1;
        public int stockToConsume => skillDef ? skillDef.stockToConsume : 1;
        public float baseRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        public bool isCombatSkill => skillDef && skillDef.isCombatSkill;
        public bool beginSkillCooldownOnSkillEnd => skillDef && skillDef.beginSkillCooldownOnSkillEnd;

        public string skillNameToken => skillDef ? skillDef.skillNameToken : "";
        public string skillDescriptionToken => skillDef ? skillDef.skillDescriptionToken : "";
        public Sprite icon => skillDef ? skillDef.icon : null;

        // The state machine the current skill activates its state on.
        public EntityStateMachine stateMachine
        {
            get
            {
                SkillDef def = skillDef;
                if (!def) return null;
                if (stateMachineFor != def || !_stateMachine)
                {
                    _stateMachine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
                    stateMachineFor = def;
                }
                return _stateMachine;
            }
        }

        protected virtual void Awake()
        {
            // Per-instance bookkeeping (a copied prefab must not share it).
            overrides = new List<SkillOverride>(overrides);
            savedStates = new Dictionary<SkillDef, SavedState>(savedStates);
            EnsureAssigned();
        }

        // Takes the loadout skill (baseSkill, else the family default) once one is known.
        void EnsureAssigned()
        {
            if (assigned) return;
            if (!baseSkill) baseSkill = defaultSkillDef;
            SkillDef pick = PickSkillDef();
            if (!pick) return;
            assigned = true;
            SetSkillInternal(pick, true);
        }

        SkillDef PickSkillDef()
        {
            SkillOverride best = null;
            foreach (SkillOverride candidate in overrides)
                if (best == null || candidate.priority >= best.priority) best = candidate;
            return best != null ? best.skillDef : baseSkill;
        }

        void SetSkillInternal(SkillDef newSkillDef, bool first = false)
        {
            if (!first && newSkillDef == _skillDef) return;
            if (_skillDef) savedStates[_skillDef] = new SavedState { stock = _stock, rechargeStopwatch = rechargeStopwatch };
            _skillDef = newSkillDef;
            if (!_skillDef)
            {
                _stock = 0;
                rechargeStopwatch = 0f;
                return;
            }
            if (_skillDef.fullRestockOnAssign || !savedStates.TryGetValue(_skillDef, out SavedState saved))
            {
                _stock = maxStock;
                rechargeStopwatch = 0f;
            }
            else
            {
                _stock = saved.stock;
                rechargeStopwatch = saved.rechargeStopwatch;
            }
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            EnsureAssigned();
            foreach (SkillOverride existing in overrides)
                if (existing.source == source && existing.skillDef == skillDef && existing.priority == priority) return;
            overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            SetSkillInternal(PickSkillDef());
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            EnsureAssigned();
            overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            SetSkillInternal(PickSkillDef());
        }

        public bool HasSkillOverrideOfPriority(SkillOverridePriority priority) => overrides.Exists(o => o.priority == priority);

        public float CalculateFinalRechargeInterval()
        {
            float interval = baseRechargeInterval;
            CharacterBody body = characterBody;
            float scale = body ? body.cooldownScale : 1f;
            float flat = body ? body.flatCooldownReduction : 0f;
            return Mathf.Min(interval, Mathf.Max(0.5f, interval * scale - flat));
        }

        // How much faster the stopwatch runs (attack speed restock for skills that ask for it).
        float RestockSpeedScale()
        {
            SkillDef def = skillDef;
            CharacterBody body = characterBody;
            if (!def || !def.attackSpeedBuffsRestockSpeed || !body) return 1f;
            float multiplier = def.attackSpeedBuffsRestockSpeed_Multiplier;
            float bonus = body.attackSpeed / Mathf.Max(0.01f, body.baseAttackSpeed) - 1f;
            return Mathf.Max(0.1f, 1f + bonus * multiplier);
        }

        protected virtual void FixedUpdate()
        {
            SkillDef def = skillDef;
            if (!def) return;
            if (def.beginSkillCooldownOnSkillEnd && IsActivationStateRunning()) return;
            RunRecharge(Time.fixedDeltaTime * RestockSpeedScale());
        }

        bool IsActivationStateRunning()
        {
            EntityStateMachine machine = stateMachine;
            Type type = skillDef.activationState.stateType;
            return machine && type != null && machine.state != null && machine.state.GetType() == type;
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            rechargeStopwatch += dt;
            float interval = CalculateFinalRechargeInterval();
            int guard = 0;
            while (rechargeStopwatch >= interval && stock < maxStock && guard++ < 100)
            {
                rechargeStopwatch -= interval;
                RestockSteplike();
                if (interval <= 0f) break;
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        public void RestockSteplike()
        {
            On.RoR2.GenericSkill.Call_RestockSteplike(this, self => self.RestockSteplikeOriginal());
        }

        void RestockSteplikeOriginal()
        {
            if (!skillDef) return;
            _stock = Mathf.Min(maxStock, stock + rechargeStock);
        }

        public void Reset()
        {
            rechargeStopwatch = 0f;
            _stock = maxStock;
        }

        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);

        public bool IsReady() => skillDef && stock >= requiredStock;

        public bool CanExecute()
        {
            SkillDef def = skillDef;
            if (!def || !IsReady() || def.activationState.stateType == null) return false;
            EntityStateMachine machine = stateMachine;
            return machine && !machine.HasPendingState() && machine.CanInterruptState(def.interruptPriority);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }

        void OnExecute()
        {
            SkillDef def = skillDef;
            EntityState state = EntityStateMachine.InstantiateState(def.activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            stateMachine.SetInterruptState(state, def.interruptPriority);
            CharacterBody body = characterBody;
            if (body)
            {
                if (def.cancelSprintingOnActivation) body.isSprinting = false;
                if (def.forceSprintDuringState) body.isSprinting = true;
                body.OnSkillActivated(this);
            }
            stock -= def.stockToConsume;
            if (def.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
        }
    }

    public partial class SkillLocator : MonoBehaviour
    {
        public partial struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        /// <summary>
        /// This stub calls GetComponents on every read, so each read returns a new array and cannot
        /// be assigned. In RoR2, allSkills is a field filled once in Awake.
        /// </summary>
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
    }
}

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
        public bool mustKeyPress;
        public bool attackSpeedBuffsRestockSpeed;
        public float attackSpeedBuffsRestockSpeed_Multiplier = 1f;
    }

    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public partial struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public string unlockableName;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}
