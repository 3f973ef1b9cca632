/*
 * Builds the AI master for the Spartan body: a clone of the game's survivor monster master whose
 * skill drivers are replaced by one per Spartan skill, checked in order from the special down,
 * plus a last driver that only closes in. Each skill's distance window comes from its reach in
 * the skill text; the spear has no stated range and is used at any distance.
 */
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanAI
    {
        public static GameObject masterPrefab;

        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject source = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster");
            if (!source)
            {
                Debug.LogError("[Spartan] AI master not built: the master to clone is missing.");
                return;
            }
            masterPrefab = PrefabAPI.InstantiateClone(source, masterName, true);
            masterPrefab.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;

            foreach (AISkillDriver driver in masterPrefab.GetComponents<AISkillDriver>())
            {
                Object.DestroyImmediate(driver);
            }
            // For Sparta!: the wider 16 m shockwave.
            AddDriver("UseSpecial", SkillSlot.Special, 0f, 16f, AISkillDriver.MovementType.ChaseMoveTarget);
            // Shield Charge / Slam: the 12 m shockwave.
            AddDriver("UseUtility", SkillSlot.Utility, 0f, 12f, AISkillDriver.MovementType.ChaseMoveTarget);
            // Shield Bash: 8 m reach.
            AddDriver("UseSecondary", SkillSlot.Secondary, 0f, 8f, AISkillDriver.MovementType.ChaseMoveTarget);
            AddDriver("UsePrimary", SkillSlot.Primary, 0f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);
            AddDriver("Chase", SkillSlot.None, 0f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);

            Modules.Content.AddMasterPrefab(masterPrefab);
        }

        private static void AddDriver(string name, SkillSlot slot, float minDistance, float maxDistance, AISkillDriver.MovementType movement)
        {
            AISkillDriver driver = masterPrefab.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.requireSkillReady = slot != SkillSlot.None;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            driver.movementType = movement;
        }
    }
}
