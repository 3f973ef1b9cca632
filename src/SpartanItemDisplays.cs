/*
 * The Spartan's item display rules. It adds none of its own, so items show no model on the body.
 */
using RoR2;
using SpartanMod.Modules.Characters;
using System.Collections.Generic;

namespace SpartanMod.Survivors.Spartan
{
    public class SpartanItemDisplays : ItemDisplaysBase
    {
        protected override void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules)
        {
        }
    }
}
