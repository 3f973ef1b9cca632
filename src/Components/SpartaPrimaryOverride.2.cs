/*
 * Swaps the primary skill for the sparta confirm skill while aiming, and restores it only once
 * aiming has ended and the primary button is up. BeginAiming applies the contextual override once
 * and cancels any pending release, EndAiming only arms the release, and FixedUpdate performs it.
 * The assigned flag stops the override from being set twice, or unset when it was never set.
 */
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    public class SpartaPrimaryOverride : MonoBehaviour
    {
        private GenericSkill primary;
        private InputBankTest input;
        private bool assigned;
        private bool awaitingRelease;

        void Awake()
        {
            primary = GetComponent<SkillLocator>().primary;
            input = GetComponent<InputBankTest>();
        }

        public void BeginAiming()
        {
            awaitingRelease = false;

            if (assigned || !primary || !SpartanSurvivor.spartaConfirmSkillDef)
                return;

            primary.SetSkillOverride(this, SpartanSurvivor.spartaConfirmSkillDef, GenericSkill.SkillOverridePriority.Contextual);
            assigned = true;
        }

        public void EndAiming()
        {
            awaitingRelease = true;
        }

        void FixedUpdate()
        {
            // A missing input bank counts as a released button, so the override cannot stay on.
            if (assigned && awaitingRelease && (!input || !input.skill1.down))
                RemoveOverride();
        }

        private void RemoveOverride()
        {
            if (assigned && primary)
                primary.UnsetSkillOverride(this, SpartanSurvivor.spartaConfirmSkillDef, GenericSkill.SkillOverridePriority.Contextual);

            assigned = false;
            awaitingRelease = false;
        }

        void OnDestroy()
        {
            RemoveOverride();
        }
    }
}
