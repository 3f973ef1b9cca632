/*
 * Builds three spear models on the character's chest and shows as many of them as the primary
 * skill has stock. Setup is lazy: LateUpdate keeps calling TryInitialize until the model is active
 * and the spear projectile prefab is loaded, and the rack exists only after that. Each spear
 * copies the children of that projectile's ghost prefab, and its renderers are collected so
 * LateUpdate can re-enable them and reapply their materials every frame. The rack is parented
 * under the model rather than this object, so OnDestroy removes it explicitly.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using SpartanMod;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components {
    public class CarriedSpears : MonoBehaviour {
        readonly GameObject[] spears = new GameObject[3];
        GenericSkill primary;
        CharacterModel characterModel;
        CharacterModel.RendererInfo[] spearRenderers;
        bool loggedStatus;
        float statusAge;
        GameObject rack;
        int visibleCount = 3;

        void TryInitialize() {
            var skills = GetComponent<SkillLocator>();
            primary = skills ? skills.primary : null;
            var model = GetComponent<ModelLocator>();
            var parent = model ? model.modelTransform : null;
            // Returns without a rack until the model exists, is active and the spear prefab is
            // loaded; primary is still refreshed, and because rack stays null LateUpdate retries
            // next frame.
            if (!parent || !parent.gameObject.activeInHierarchy || !SpartanAssets.spearProjectilePrefab) {
                return;
            }
            var locator = parent.GetComponent<ChildLocator>();
            // Falls back to the model root when there is no ChildLocator or no child named Chest.
            var anchor = locator ? locator.FindChild("Chest") : null;
            if (!anchor) {
                anchor = parent;
            }
            rack = new GameObject("SpartanCarriedSpears");
            rack.transform.SetParent(anchor, false);
            rack.transform.localPosition = new Vector3(0.08f, 0.4f, -0.24f);
            rack.transform.localRotation = Quaternion.Euler(0f, 0f, -30f);

            var ghostPrefab = SpartanAssets.spearProjectilePrefab.GetComponent<ProjectileController>().ghostPrefab;
            characterModel = parent.GetComponent<CharacterModel>();
            var renderers = new List<CharacterModel.RendererInfo>();
            var layer = parent.gameObject.layer;
            // Spears take the layer of the character model's first base renderer when one exists,
            // so they share the body's layer; otherwise the model root's layer is kept.
            if (characterModel && characterModel.baseRendererInfos.Length > 0 && characterModel.baseRendererInfos[0].renderer) {
                layer = characterModel.baseRendererInfos[0].renderer.gameObject.layer;
            }
            for (var i = 0; i < spears.Length; i++) {
                var spear = new GameObject("CarriedSpear" + (i + 1));
                spear.transform.SetParent(rack.transform, false);
                spear.transform.localScale = Vector3.one * .64f;
                // Spreads the spears side by side: i = 0, 1, 2 gives x offsets of -0.08, 0 and
                // 0.08 and a roll of -2, 0 and 2 degrees.
                spear.transform.localPosition = new Vector3((i - 1) * .08f, 0f, 0f);
                spear.transform.localRotation = Quaternion.Euler(-90f, 0f, (i - 1) * 2f);
                foreach (Transform child in ghostPrefab.transform) {
                    var visual = Instantiate(child.gameObject, spear.transform, false);
                    visual.SetActive(true);
                    foreach (var t in visual.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
                    foreach (var r in visual.GetComponentsInChildren<Renderer>(true)) {
                        renderers.Add(new CharacterModel.RendererInfo {
                            renderer = r,
                            defaultMaterial = r.sharedMaterial,
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false
                        });
                    }
                }
                spears[i] = spear;
            }
            spearRenderers = renderers.ToArray();
            Debug.Log("[Spartan] Created carried spears on " + anchor.name + "; renderers=" + rack.GetComponentsInChildren<Renderer>(true).Length + "; scale=" + anchor.lossyScale);
        }

        void LateUpdate() {
            if (!rack) TryInitialize();
            if (!rack || !primary) return;
            // While the primary holds SpartanSurvivor.spartaConfirmSkillDef, visibleCount keeps
            // its last value; otherwise it follows stock clamped to 0..3, so a stock of 5 shows 3.
            if (primary.skillDef != SpartanSurvivor.spartaConfirmSkillDef) {
                visibleCount = Mathf.Clamp(primary.stock, 0, spears.Length);
            }
            if (spearRenderers != null) {
                foreach (var info in spearRenderers) {
                    if (!info.renderer) continue;
                    info.renderer.enabled = true;
                    // Every frame each surviving spear renderer is re-enabled and its default
                    // material reapplied, through the CharacterModel when there is one, otherwise
                    // directly.
                    if (characterModel) characterModel.UpdateRendererMaterials(info.renderer, info.defaultMaterial, false);
                    else info.renderer.sharedMaterial = info.defaultMaterial;
                }
            }
            statusAge += Time.deltaTime;
            // Logs one diagnostic line after more than a second of LateUpdates with a rack.
            if (!loggedStatus && statusAge > 1f) {
                loggedStatus = true;
                var renderer = spearRenderers.Length > 0 ? spearRenderers[0].renderer : null;
                Debug.Log("[Spartan] Carried spear status: stock=" + primary.stock + "; shown=" + visibleCount + "; visibility=" + (characterModel ? characterModel.visibility.ToString() : "no model") + "; layer=" + (renderer ? renderer.gameObject.layer.ToString() : "no mesh") + "; active=" + (renderer && renderer.gameObject.activeInHierarchy) + "; material=" + (renderer && renderer.sharedMaterial ? renderer.sharedMaterial.name : "none") + "; bounds=" + (renderer ? renderer.bounds.ToString() : "none"));
            }
            for (var i = 0; i < spears.Length; i++) {
                // Shows the first visibleCount spears and hides the rest, calling SetActive only
                // on a change; with visibleCount 2, spears 0 and 1 show and spear 2 hides.
                if (spears[i].activeSelf != i < visibleCount) spears[i].SetActive(i < visibleCount);
            }
        }

        void OnDestroy() {
            if (rack) Destroy(rack);
        }
    }
}
