/*
 * Shows zero to three spear meshes on the model to match the primary skill's stock. Start collects
 * every model child whose name starts with Spear 1, 2 or 3, inactive ones included, and LateUpdate
 * switches them on or off.
 */
using UnityEngine;
using System.Linq;

namespace SpartanMod.Survivors.Spartan.Components
{
    public class SpartanModelSpearStock : MonoBehaviour
    {
        private RoR2.GenericSkill primary;
        private Transform[] parts;
        private int visibleCount = 3;

        private void Start()
        {
            var skills = GetComponent<RoR2.SkillLocator>();
            primary = skills ? skills.primary : null;

            var locator = GetComponent<RoR2.ModelLocator>();
            Transform model = locator ? locator.modelTransform : null;

            if (model)
                parts = model.GetComponentsInChildren<Transform>(true)
                    .Where(t => t.name.StartsWith("Spear 1 ") || t.name.StartsWith("Spear 2 ") || t.name.StartsWith("Spear 3 "))
                    .ToArray();
        }

        private void LateUpdate()
        {
            if (!primary || parts == null)
                return;

            // While the confirm skill overrides the primary, the count keeps its last value
            // instead of reading the override's stock.
            if (primary.skillDef != SpartanSurvivor.spartaConfirmSkillDef)
                visibleCount = Mathf.Clamp(primary.stock, 0, 3);

            foreach (var part in parts)
                if (part)
                    part.gameObject.SetActive(part.name[6] - '0' <= visibleCount);
        }
    }
}
