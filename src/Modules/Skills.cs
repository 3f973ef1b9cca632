/*
 * Builds the skill slots of a body: removes the slots copied from the cloned body, adds a slot
 * with its own registered skill family, creates registered skill definitions from a SkillDefInfo,
 * and adds definitions to a slot's family as variants.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;

namespace SpartanMod.Modules
{
    /// <summary>
    /// Each method works on a body prefab whose SkillLocator and GenericSkill components it reads
    /// or replaces; the families and definitions it creates are registered through Content.
    /// </summary>
    public static class Skills
    {
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // Passing true includes GenericSkills on inactive children. The SkillLocator's slot
            // fields are not cleared here; only CreateGenericSkillWithSkillFamily reassigns them.
            foreach (GenericSkill skill in bodyPrefab.GetComponentsInChildren<GenericSkill>(true))
            {
                // DestroyImmediate removes the component at once rather than at the end of the
                // frame, so a later GetComponents call no longer finds it.
                UnityEngine.Object.DestroyImmediate(skill);
            }
        }

        /// <summary>
        /// Adds the slot's GenericSkill with a new, empty family and assigns it on the SkillLocator.
        /// hidden keeps the slot out of the character select loadout.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot, bool hidden = false)
        {
            // The body must already have a SkillLocator; the slot's enum name becomes the family
            // name, so SkillSlot.Primary gives "Primary".
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            GenericSkill skill = CreateGenericSkillWithSkillFamily(bodyPrefab, skillSlot.ToString(), hidden);
            // Any other SkillSlot value still gets a GenericSkill and a registered family but is
            // assigned to no locator field.
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    skillLocator.primary = skill;
                    break;
                case SkillSlot.Secondary:
                    skillLocator.secondary = skill;
                    break;
                case SkillSlot.Utility:
                    skillLocator.utility = skill;
                    break;
                case SkillSlot.Special:
                    skillLocator.special = skill;
                    break;
            }
            return skill;
        }

        private static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string familyName, bool hidden)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            skill.hideInCharacterSelect = hidden;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // Example: a body prefab named SpartanBody and the family name Primary give
            // SpartanBodyPrimaryFamily.
            family.name = bodyPrefab.name + familyName + "Family";
            // Starts with no variants, so the slot stays empty until AddSkillsToFamily grows the
            // array.
            family.variants = new SkillFamily.Variant[0];
            skill._skillFamily = family;
            Content.AddSkillFamily(family);
            return skill;
        }

        /// <summary>
        /// Each call builds a new SkillDef and registers it, so two calls with equal info yield two
        /// separate definitions that both reach the pack.
        /// </summary>
        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            // skillName serves as both the Unity object name and the skill's own name.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            // The array is assigned by reference, so the definition and the info share one
            // keywordTokens array.
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            // Names the state machine the activation state runs on; the body needs a machine with
            // this customName, as set by Prefabs.AddEntityStateMachine.
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            Content.AddSkillDef(skillDef);
            return skillDef;
        }

        /// <summary>
        /// These four need the slot created first with CreateGenericSkillWithSkillFamily; otherwise
        /// the locator field is unset and reading its skillFamily fails.
        /// </summary>
        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);

        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);

        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);

        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        /// <summary>
        /// Each definition becomes a variant that needs no unlockable; the first one added is the
        /// family's default.
        /// </summary>
        private static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // The array grows by one per definition and keeps earlier variants in place; for
                // example, a family with one variant given two definitions ends with three, the
                // new ones at indices 1 and 2.
                Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef };
            }
        }
    }

    /// <summary>
    /// The settings of one skill definition. The defaults are those of a plain combat skill with
    /// one charge that cancels sprinting when used and is not cancelled by sprinting.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// Defaults to an empty array rather than null.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        /// <summary>
        /// Has no default and must be set by the caller.
        /// </summary>
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Skill;

        /// <summary>
        /// With the stock defaults, one charge is held, one is needed and spent per use, and one
        /// comes back after each recharge interval.
        /// </summary>
        public int baseMaxStock = 1;
        public float baseRechargeInterval;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse;
        /// <summary>
        /// Defaults to true, so the slot starts with full stock when this definition is assigned.
        /// </summary>
        public bool fullRestockOnAssign = true;
        public bool beginSkillCooldownOnSkillEnd;
        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
    }
}
