/*
 * Swaps the primary skill for the confirm skill while aiming. BeginAiming adds the override once
 * and clears any pending release; EndAiming only marks it for removal, and FixedUpdate removes it
 * once the primary button is up, so the override lasts until a held press ends. Destruction
 * removes it too.
 */
using RoR2;
using UnityEngine;
using static RoR2.GenericSkill;

namespace SpartanMod.Survivors.Spartan.Components {
    public class SpartaPrimaryOverride : MonoBehaviour {
        GenericSkill primary;
        InputBankTest input;
        bool assigned;
        bool awaitingRelease;
        void Awake() { primary = GetComponent<SkillLocator>().primary; input = GetComponent<InputBankTest>(); }
        public void BeginAiming() { awaitingRelease = false; if (!assigned && primary && SpartanSurvivor.spartaConfirmSkillDef) { primary.SetSkillOverride(this, SpartanSurvivor.spartaConfirmSkillDef, SkillOverridePriority.Contextual); assigned = true; } }
        public void EndAiming() => awaitingRelease = true;
        void FixedUpdate() { if (assigned && awaitingRelease && (!input || !input.skill1.down)) RemoveOverride(); }
        void RemoveOverride() { if (assigned && primary) primary.UnsetSkillOverride(this, SpartanSurvivor.spartaConfirmSkillDef, SkillOverridePriority.Contextual); assigned = false; awaitingRelease = false; }
        void OnDestroy() => RemoveOverride();
    }
}
