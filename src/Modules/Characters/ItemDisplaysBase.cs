/*
 * Base of a character's item display rules. SetItemDisplays builds an item display rule set from
 * the rules the subclass adds and gives it to the character model.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace SpartanMod.Modules.Characters
{
    public abstract class ItemDisplaysBase
    {
        public void SetItemDisplays(CharacterModel characterModel)
        {
            ItemDisplayRuleSet ruleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ruleSet.name = "idrs" + characterModel.name;
            var rules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            SetItemDisplayRules(rules);
            ruleSet.keyAssetRuleGroups = rules.ToArray();
            characterModel.itemDisplayRuleSet = ruleSet;
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
