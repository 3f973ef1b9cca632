/*
 * Shows as many carried spears on the model as the primary skill has stock, at most three. Start
 * collects the model's transforms named Spear 1, 2 or 3, and LateUpdate sets their visibility,
 * keeping the last count while the confirm skill overrides the primary.
 */
using RoR2;
using System.Linq;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components { public class SpartanModelSpearStock : MonoBehaviour {
    GenericSkill primary;
    Transform[] parts;
    int visibleCount = 3;
    void Start() {
        var skills = GetComponent<SkillLocator>();
        primary = skills ? skills.primary : null;
        var locator = GetComponent<ModelLocator>();
        var root = locator ? locator.modelTransform : null;
        if (root) parts = root.GetComponentsInChildren<Transform>(true)
            .Where(t => t.name.StartsWith("Spear 1 ") || t.name.StartsWith("Spear 2 ")
                || t.name.StartsWith("Spear 3 ")).ToArray();
    }
    void LateUpdate() {
        if (!primary || parts == null) return;
        if (primary.skillDef != SpartanSurvivor.spartaConfirmSkillDef)
            visibleCount = Mathf.Clamp(primary.stock, 0, 3);
        foreach (var part in parts) if (part)
            part.gameObject.SetActive(part.name[6] - '0' <= visibleCount);
    }
}
}
