/*
 * Swaps a character model's rig and renderers at runtime for a prefab loaded from an asset bundle.
 * It retargets the existing attachments, animation clips, layers and materials onto the new rig,
 * and restores the previous rig state if any step throws. It also hooks the model's material
 * update to dim the healing flash on swapped models. A further method builds the thrown spear's
 * projectile ghost from static copies of the carried spear meshes. The bundle, three imported
 * clips and the hook flag are static, so they are shared by every model the class touches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Rendering;

namespace SpartanMod.Survivors.Spartan.Components {
    internal static class SpartanVisualSetup {
        /// <summary>
        /// Loaded once by the first Apply call that finds the file, then reused by later calls and
        /// by ApplyGameMaterials' callers.
        /// </summary>
        static AssetBundle bundle;
        /// <summary>
        /// Filled from the imported "Spartan_" clips on each successful import; a clip the bundle
        /// lacks leaves its field null.
        /// </summary>
        internal static AnimationClip chargeBraceClip;
        internal static AnimationClip chargeDashClip;
        internal static AnimationClip displayIdleClip;
        /// <summary>
        /// Ensures the UpdateMaterials hook is added once, even when Apply runs on several models.
        /// </summary>
        static bool healingFlashHooked;

        /// <summary>
        /// Returns true only when the new visual was installed; every early exit and every caught
        /// exception returns false, with the prefab left as it was.
        /// </summary>
        public static bool Apply(CharacterModel model) {
            // A child named "SpartanVisual" marks a model that was already converted, so a second
            // call does nothing.
            if (!model || model.transform.Find("SpartanVisual")) return false;
            // Read through Config.Bind on every call, so the config entry is created on first use
            // with a default of enabled.
            if (!SpartanPlugin.instance.Config.Bind("Visual Test", "Enable Spartan model", true,
                "Use the first custom Spartan model. Disable to return to the tutorial visuals.").Value) return false;

            GameObject visual = null;
            Transform importedArmature = null;
            Action restoreOldModel = null;
            try {
                // The file is looked for in an "AssetBundles" folder next to the plugin assembly;
                // a missing file returns before anything on the model changes.
                if (!bundle) {
                    var path = Path.Combine(Path.GetDirectoryName(SpartanPlugin.instance.Info.Location), "AssetBundles", "spartanvisualtest");
                    if (!File.Exists(path)) { Debug.LogWarning("[Spartan Visual] Bundle missing; keeping the tutorial model: " + path); return false; }
                    bundle = AssetBundle.LoadFromFile(path);
                }
                if (!bundle) return false;
                var bundleVisual = bundle.LoadAsset<GameObject>("SpartanInGameVisual");
                var animator = model.GetComponent<Animator>();
                if (!bundleVisual || !animator || !animator.runtimeAnimatorController) {
                    Debug.LogWarning("[Spartan Visual] Model or template animator not found; keeping the tutorial model."); return false;
                }

                visual = UnityEngine.Object.Instantiate(bundleVisual);
                visual.name = "SpartanVisual";
                // Passing false keeps the local values, and the following lines reset them so the
                // visual sits exactly on the model root.
                visual.transform.SetParent(model.transform, false);
                visual.transform.localPosition = Vector3.zero;
                visual.transform.localRotation = Quaternion.identity;
                visual.transform.localScale = Vector3.one;
                if (visual.transform.parent != model.transform) throw new InvalidOperationException("Spartan visual was not attached to the character prefab.");

                var editorAnimator = visual.GetComponent<Animator>();
                // The imported prefab's own Animator is removed so only the character's Animator
                // drives the bones.
                if (editorAnimator) UnityEngine.Object.DestroyImmediate(editorAnimator);
                var oldArmature = model.transform.Find("Armature");
                var newArmature = visual.transform.Find("Armature");
                // Nothing has been moved yet, so destroying the visual is enough to undo this
                // attempt.
                if (!oldArmature || !newArmature) { UnityEngine.Object.DestroyImmediate(visual); return false; }

                // Bones are looked up by name; duplicate bone names make ToDictionary throw, which
                // the catch block turns into a rollback.
                var bones = newArmature.GetComponentsInChildren<Transform>(true).ToDictionary(t => t.name, t => t);
                // Collected before any reparenting, and excluding the new visual's renderers, so
                // these are only the existing ones that get hidden and later restored.
                var oldRenderers = model.GetComponentsInChildren<Renderer>(true).Where(r => !r.transform.IsChildOf(visual.transform)).ToArray();
                importedArmature = newArmature;
                // Each closure snapshots one old transform's parent and local pose, so attachments
                // moved onto new bones can be put back exactly.
                var restoreTransforms = new List<Action>();
                foreach (var old in oldArmature.GetComponentsInChildren<Transform>(true)) {
                    Transform priorParent = old.parent;
                    Vector3 priorPosition = old.localPosition;
                    Quaternion priorRotation = old.localRotation;
                    Vector3 priorScale = old.localScale;
                    restoreTransforms.Add(() => {
                        if (!old) return;
                        old.SetParent(priorParent, false);
                        old.localPosition = priorPosition;
                        old.localRotation = priorRotation;
                        old.localScale = priorScale;
                    });
                }
                // These snapshots feed restoreOldModel, which only the catch block invokes.
                var priorInfos = model.baseRendererInfos;
                var priorMain = model.mainSkinnedMeshRenderer;
                var priorController = animator.runtimeAnimatorController;
                var priorAvatar = animator.avatar;
                var priorLocator = model.GetComponent<ChildLocator>();
                var priorPairs = priorLocator ? priorLocator.transformPairs.ToArray() : null;
                var priorEnabled = oldRenderers.Select(r => r.enabled).ToArray();
                restoreOldModel = () => {
                    foreach (var restore in restoreTransforms) restore();
                    oldArmature.name = "Armature";
                    if (priorLocator) priorLocator.transformPairs = priorPairs;
                    model.baseRendererInfos = priorInfos;
                    model.mainSkinnedMeshRenderer = priorMain;
                    animator.runtimeAnimatorController = priorController;
                    animator.avatar = priorAvatar;
                    for (int i = 0; i < oldRenderers.Length; i++) if (oldRenderers[i]) oldRenderers[i].enabled = priorEnabled[i];
                };

                // Keep the old rig alive until the import is complete. Every setup failure can then restore the prefab.
                oldArmature.name = "SpartanLegacyArmature";
                // The new rig is lifted out of the visual so it sits directly under the model
                // root, where the avatar below is built.
                newArmature.SetParent(model.transform, false);

                // Locator entries pointing into the old rig are redirected to the same-named new
                // bone, or, when none exists, their transform is reparented by MoveAttachment so
                // the entry keeps a valid target.
                var locator = model.GetComponent<ChildLocator>();
                if (locator) {
                    var pairs = locator.transformPairs;
                    for (int i = 0; i < pairs.Length; i++) {
                        var old = pairs[i].transform;
                        if (!old || !old.IsChildOf(oldArmature)) continue;
                        if (bones.TryGetValue(old.name, out var replacementBone)) pairs[i].transform = replacementBone;
                        else MoveAttachment(old, oldArmature, bones);
                    }
                    locator.transformPairs = pairs;
                }
                // Hurt boxes are not renamed or replaced; they are reparented onto matching new
                // bones so hit detection follows the new pose.
                foreach (var hurtBox in oldArmature.GetComponentsInChildren<HurtBox>(true)) MoveAttachment(hurtBox.transform, oldArmature, bones);

                var fallback = bundle.LoadAsset<RuntimeAnimatorController>("animSpartanGame");
                // Uses the bundle's controller as the base when present, otherwise the character's
                // current controller, so the state machine stays the same and only clips change.
                var overrides = new AnimatorOverrideController(fallback ? fallback : animator.runtimeAnimatorController);
                // Keys drop the eight-character "Spartan_" prefix, so "Spartan_Idle" is stored
                // under "Idle" and replaces any base clip named "Idle".
                var importedClips = bundle.LoadAllAssets<AnimationClip>().Where(c => c.name.StartsWith("Spartan_")).ToDictionary(c => c.name.Substring(8), c => c);
                importedClips.TryGetValue("Idle", out displayIdleClip);
                importedClips.TryGetValue("ChargeBrace", out chargeBraceClip);
                importedClips.TryGetValue("ChargeDash", out chargeDashClip);
                var pairsToReplace = new List<KeyValuePair<AnimationClip, AnimationClip>>();
                overrides.GetOverrides(pairsToReplace);
                int replacements = 0;
                // A slot is overridden only when its original clip name matches an imported key;
                // all other slots keep their base clip.
                for (int i = 0; i < pairsToReplace.Count; i++) if (pairsToReplace[i].Key && importedClips.TryGetValue(pairsToReplace[i].Key.name, out var clip)) { pairsToReplace[i] = new KeyValuePair<AnimationClip, AnimationClip>(pairsToReplace[i].Key, clip); replacements++; }
                overrides.ApplyOverrides(pairsToReplace);
                animator.runtimeAnimatorController = overrides;
                // The avatar is built from the whole model hierarchy, rooted at "ROOT", and Rebind
                // makes the Animator resolve bone paths against the new rig.
                animator.avatar = AvatarBuilder.BuildGenericAvatar(model.gameObject, "ROOT");
                animator.Rebind();

                // Takes the layer of the first hidden renderer, or the model's own layer when
                // there were none.
                int layer = oldRenderers.Length > 0 ? oldRenderers[0].gameObject.layer : model.gameObject.layer;
                foreach (var transform in visual.GetComponentsInChildren<Transform>(true)) transform.gameObject.layer = layer;
                // The new rig is no longer under the visual, so it needs its own pass.
                foreach (var transform in newArmature.GetComponentsInChildren<Transform>(true)) transform.gameObject.layer = layer;
                foreach (var oldRenderer in oldRenderers) oldRenderer.enabled = false;

                // Must run before renderers are collected, because it destroys the multi-material
                // renderers and replaces them with single-material children.
                SplitMaterialSections(visual);
                var renderers = visual.GetComponentsInChildren<Renderer>(true);
                ApplyGameMaterials(renderers, oldRenderers.SelectMany(r => r.sharedMaterials).FirstOrDefault(m => m && m.shader == Modules.Materials.hotpoo));
                model.baseRendererInfos = renderers.Select(r => new CharacterModel.RendererInfo { renderer = r, defaultMaterial = r.sharedMaterial, defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false }).ToArray();
                model.mainSkinnedMeshRenderer = renderers.OfType<SkinnedMeshRenderer>().FirstOrDefault();
                // Any of these checks throwing sends control to the catch block, which undoes
                // every change made above.
                if (renderers.Length == 0 || renderers.Any(r => !r.transform.IsChildOf(model.transform)) || newArmature.parent != model.transform) throw new InvalidOperationException("Spartan renderers or rig are outside the character prefab.");
                // Receives the hidden renderer list from this method.
                visual.AddComponent<SpartanLegacyRendererGuard>().renderers = oldRenderers;
                model.gameObject.AddComponent<SpartanRenderDiagnostics>();
                if (!healingFlashHooked) {
                    On.RoR2.CharacterModel.UpdateMaterials += SoftenHealingFlash;
                    healingFlashHooked = true;
                }
                Debug.Log($"[Spartan Visual] Installed model; renderers={renderers.Length}; overridden clips={replacements}");
                return true;
            } catch (Exception e) {
                // Undoes in reverse dependency order: the old state first, then the imported rig
                // and finally the visual.
                restoreOldModel?.Invoke();
                if (importedArmature) UnityEngine.Object.DestroyImmediate(importedArmature.gameObject);
                if (visual) UnityEngine.Object.DestroyImmediate(visual);
                Debug.LogError("[Spartan Visual] Model setup failed: " + e);
                return false;
            }
        }

        /// <summary>
        /// Replaces each multi-material skinned renderer with one child renderer per non-empty
        /// submesh, each using a copy of the mesh trimmed to that submesh.
        /// </summary>
        static void SplitMaterialSections(GameObject visual) {
            foreach (var renderer in visual.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
                var shared = renderer.sharedMesh;
                // Single-submesh renderers already use one material and are left untouched.
                if (!shared || shared.subMeshCount <= 1) continue;
                var materials = renderer.sharedMaterials;
                // Each submesh needs its own material, so a count mismatch aborts the whole
                // import.
                if (materials.Length != shared.subMeshCount) throw new InvalidOperationException("Missing material sections: " + renderer.name);

                // Counts are index totals, three per triangle; submeshes of 300 and 0 indices give
                // expected 300, one child and a logged 100 triangles.
                int expected = 0, actual = 0;
                for (int i = 0; i < shared.subMeshCount; i++) {
                    var triangles = shared.GetTriangles(i);
                    expected += triangles.Length;
                    // Empty submeshes get no child but still add to the expected total.
                    if (triangles.Length == 0) continue;
                    var mesh = UnityEngine.Object.Instantiate(shared);
                    mesh.name = shared.name + " section " + i;
                    mesh.subMeshCount = 1;
                    mesh.SetTriangles(triangles, 0, false);
                    // SetTriangles was told not to recalculate bounds, so the full mesh's bounds
                    // are copied to keep culling the same.
                    mesh.bounds = shared.bounds;

                    var child = new GameObject(renderer.name + " Section " + i) { layer = renderer.gameObject.layer };
                    child.transform.SetParent(renderer.transform, false);
                    var skinned = child.AddComponent<SkinnedMeshRenderer>();
                    skinned.sharedMesh = mesh;
                    skinned.sharedMaterial = materials[i];
                    // Shares the original bone array and root bone, so the sections deform exactly
                    // like the source renderer.
                    skinned.bones = renderer.bones;
                    skinned.rootBone = renderer.rootBone;
                    skinned.localBounds = renderer.localBounds;
                    skinned.updateWhenOffscreen = renderer.updateWhenOffscreen;
                    skinned.quality = renderer.quality;
                    skinned.enabled = renderer.enabled;
                    skinned.shadowCastingMode = renderer.shadowCastingMode;
                    skinned.receiveShadows = renderer.receiveShadows;
                    actual += mesh.GetTriangles(0).Length;
                }
                // Throwing here leaves the source renderer in place and lets Apply roll back.
                if (actual != expected) throw new InvalidOperationException("Material split changed triangle count.");
                // Only the renderer component is destroyed; its GameObject stays as the parent of
                // the new section children.
                UnityEngine.Object.DestroyImmediate(renderer);
                Debug.Log($"[Spartan Visual] Preserved {expected / 3} triangles across {shared.subMeshCount} single-material sections (1.0.4)");
            }
        }

        /// <summary>
        /// Reused for every renderer on every hooked update and cleared before each use.
        /// </summary>
        static readonly MaterialPropertyBlock healingFlashProperties = new MaterialPropertyBlock();

        /// <summary>
        /// Replaces each authored material with a material using the character shader from
        /// Modules.Materials, with shared authored materials mapped to one shared replacement.
        /// </summary>
        static void ApplyGameMaterials(Renderer[] renderers, Material lightingTemplate) {
            var mercBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/MercBody");
            var body = mercBody ? mercBody.GetComponentInChildren<CharacterModel>() : null;
            // A matching material from the MercBody prefab takes precedence, and the one passed in
            // is kept when none is found.
            if (body) lightingTemplate = body.baseRendererInfos.Select(r => r.defaultMaterial).FirstOrDefault(m => m && m.shader == Modules.Materials.hotpoo) ?? lightingTemplate;
            var shader = Modules.Materials.hotpoo;
            if (!shader) throw new InvalidOperationException("RoR2 character shader was not found.");
            // Maps each authored material to its replacement, so a material used by several
            // sections becomes one new material.
            var replacements = new Dictionary<Material, Material>();
            foreach (var renderer in renderers) {
                var current = renderer.sharedMaterials;
                for (int i = 0; i < current.Length; i++) {
                    var authoring = current[i];
                    if (!authoring) continue;
                    if (!replacements.TryGetValue(authoring, out var material)) {
                        var texture = authoring.mainTexture;
                        var tint = authoring.HasProperty("_Color") ? authoring.GetColor("_Color") : Color.white;
                        // Without a texture the authored color is used on its own and is converted
                        // with Unity's gamma conversion; alpha is always forced opaque.
                        if (!texture) tint = tint.gamma;
                        tint.a = 1f;
                        // Copying the template carries its remaining property values; the shader
                        // is then set explicitly in both branches.
                        material = lightingTemplate ? new Material(lightingTemplate) : new Material(shader);
                        material.shader = shader;
                        foreach (var keyword in new[] { "CUTOUT", "PRINT_CUTOFF", "SPLATMAP", "USE_VERTEX_COLORS", "USE_VERTEX_COLORS_FOR_FRESNEL_EMISSION_AND_FLOWMAP", "FLOWMAP", "FRESNEL_EMISSION", "FORCE_SPEC" })
                            material.DisableKeyword(keyword);
                        material.EnableKeyword("DITHER");
                        material.name = authoring.name + " Spartan Game";
                        // Unity's opaque geometry queue.
                        material.renderQueue = 2000;
                        material.SetColor("_Color", tint);
                        material.SetTexture("_MainTex", texture ? texture : Texture2D.whiteTexture);
                        material.SetTextureScale("_MainTex", Vector2.one);
                        material.SetTextureOffset("_MainTex", Vector2.zero);
                        // Culling off renders both faces of each triangle.
                        material.SetInt("_Cull", (int)CullMode.Off);
                        material.SetFloat("_EnableCutout", 0f);
                        material.SetFloat("_DitherOn", 1f);
                        material.SetFloat("_PrintOn", 0f);
                        material.SetFloat("_SplatmapOn", 0f);
                        material.SetFloat("_ColorsOn", 0f);
                        material.SetFloat("_DoubleColorsOn", 0f);
                        material.SetFloat("_FlowmapOn", 0f);
                        material.SetFloat("_FEON", 0f);
                        if (material.HasProperty("_LimbRemovalOn")) material.SetFloat("_LimbRemovalOn", 0f);
                        material.SetFloat("_RampInfo", 1f);
                        material.SetFloat("_DecalLayer", 2f);
                        material.SetFloat("_NormalStrength", 0f);
                        material.SetFloat("_Smoothness", authoring.HasProperty("_Glossiness") ? Mathf.Clamp(authoring.GetFloat("_Glossiness"), 0f, 0.3f) : 0.15f);
                        material.SetFloat("_SpecularStrength", 0.05f);
                        material.SetFloat("_SpecularExponent", 4f);
                        material.SetFloat("_ForceSpecOn", 0f);
                        material.SetFloat("_Fade", 1f);
                        bool isEye = authoring.name.ToLowerInvariant().Contains("eye");
                        material.SetTexture("_EmTex", texture ? texture : Texture2D.whiteTexture);
                        material.SetTextureScale("_EmTex", Vector2.one);
                        material.SetTextureOffset("_EmTex", Vector2.zero);
                        material.SetColor("_EmColor", tint);
                        bool isThinFabric = authoring.name.ToLowerInvariant().Contains("fabric") || authoring.name.ToLowerInvariant().Contains("leather") || authoring.name.ToLowerInvariant().Contains("suit") || authoring.name.ToLowerInvariant().Contains("sole");
                        // Emission reuses the albedo; example: a textured "BootSole" gets 0.35,
                        // the same name without a texture gets 0.08, and any name containing "eye"
                        // gets 1.
                        material.SetFloat("_EmPower", isEye ? 1f : (texture && isThinFabric ? 0.35f : 0.08f));
                        replacements.Add(authoring, material);
                    }
                    current[i] = material;
                }
                renderer.sharedMaterials = current;
            }
            Debug.Log($"[Spartan Visual] Applied opaque RoR2 character materials: {replacements.Count}; smoothed lighting; albedo emission; baked normals disabled; shipped character template (1.0.4)");
        }

        /// <summary>
        /// Runs the original update first, then scales down the flash color only on models carrying
        /// the Spartan visual.
        /// </summary>
        static void SoftenHealingFlash(On.RoR2.CharacterModel.orig_UpdateMaterials orig, CharacterModel model) {
            orig.Invoke(model);
            if (!model.body || !model.body.healthComponent || !model.transform.Find("SpartanVisual")) return;
            var health = model.body.healthComponent;
            // Heal decays over 0.35 seconds and hit over 0.15; 0.1 seconds after a heal with no
            // recent hit gives sqrt(1 - 0.286) ≈ 0.85 against 0, so the flash is dimmed.
            float heal = Mathf.Sqrt(Mathf.Clamp01(1f - health.timeSinceLastHeal / 0.35f));
            float hit = Mathf.Clamp01(1f - health.timeSinceLastHit / 0.15f);
            // When the hit flash is as strong or stronger, the color is left as the original
            // update set it.
            if (heal <= hit) return;

            int flashColor = Shader.PropertyToID("_FlashColor");
            foreach (var rendererInfo in model.baseRendererInfos) {
                if (!rendererInfo.renderer) continue;
                // Clearing first matters because the block is shared between renderers and between
                // calls.
                healingFlashProperties.Clear();
                rendererInfo.renderer.GetPropertyBlock(healingFlashProperties);
                var color = healingFlashProperties.GetColor(flashColor);
                // Only RGB is scaled to 20 percent; alpha keeps its value.
                color.r *= 0.2f;
                color.g *= 0.2f;
                color.b *= 0.2f;
                healingFlashProperties.SetColor(flashColor, color);
                rendererInfo.renderer.SetPropertyBlock(healingFlashProperties);
            }
        }

        /// <summary>
        /// Builds a new projectile ghost from the two carried spear meshes; any failure keeps the
        /// current ghost.
        /// </summary>
        public static void UpdateThrownSpear(CharacterModel model) {
            GameObject ghost = null;
            try {
                var controller = SpartanAssets.spearProjectilePrefab.GetComponent<ProjectileController>();
                var parts = model.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(r => r.name.StartsWith("Spear 1 ")).ToArray();
                // Exactly two parts are required, one ending in "shaft" and one in "tip"; First
                // throws if either suffix is missing.
                if (parts.Length != 2) throw new InvalidOperationException("Expected polished spear shaft and tip.");

                ghost = new GameObject("SpartanSpearGhost");
                // The new ghost sits under the same parent as the current ghost prefab.
                ghost.transform.SetParent(controller.ghostPrefab.transform.parent, false);
                ghost.AddComponent<ProjectileGhostController>();
                var shaft = parts.First(r => r.name.EndsWith("shaft"));
                var tip = parts.First(r => r.name.EndsWith("tip"));
                // Direction from shaft center to tip center in mesh space, used as the spear's
                // long axis.
                var alongSpear = (tip.sharedMesh.bounds.center - shaft.sharedMesh.bounds.center).normalized;
                // The tip vertex furthest along that axis becomes the point.
                var tipPoint = tip.sharedMesh.vertices.OrderByDescending(v => Vector3.Dot(v, alongSpear)).First();
                var align = Quaternion.FromToRotation(alongSpear, Vector3.forward);

                foreach (var part in parts) {
                    var mesh = UnityEngine.Object.Instantiate(part.sharedMesh);
                    mesh.name = part.name + " Projectile";
                    var vertices = mesh.vertices;
                    var normals = mesh.normals;
                    // Each vertex is shifted so the point is at the origin, then rotated so the
                    // spear axis becomes +Z, the projectile's forward.
                    for (int i = 0; i < vertices.Length; i++) vertices[i] = align * (vertices[i] - tipPoint);
                    for (int i = 0; i < normals.Length; i++) normals[i] = align * normals[i];
                    mesh.vertices = vertices;
                    mesh.normals = normals;
                    mesh.RecalculateBounds();

                    var copy = new GameObject(part.name);
                    copy.transform.SetParent(ghost.transform, false);
                    copy.layer = part.gameObject.layer;
                    copy.AddComponent<MeshFilter>().sharedMesh = mesh;
                    var renderer = copy.AddComponent<MeshRenderer>();
                    renderer.sharedMaterials = part.sharedMaterials;
                    renderer.shadowCastingMode = ShadowCastingMode.On;
                }
                // Expects two renderers and no colliders before the prefab is swapped.
                if (ghost.GetComponentsInChildren<Renderer>(true).Length != 2 || ghost.GetComponentsInChildren<Collider>(true).Length != 0) throw new InvalidOperationException("Projectile visual validation failed.");
                controller.ghostPrefab = ghost;
                Debug.Log("[Spartan Visual] Thrown spear uses carried spear meshes; parts=2; point aligned with projectile.");
            } catch (Exception e) {
                // ghostPrefab is only assigned after validation, so destroying the ghost leaves
                // the projectile unchanged.
                if (ghost) UnityEngine.Object.DestroyImmediate(ghost);
                Debug.LogError("[Spartan Visual] Keeping previous thrown spear: " + e);
            }
        }

        /// <summary>
        /// Walks up from the attachment's parent toward oldRoot, excluding it, and reparents the
        /// attachment onto the first new bone whose name matches an ancestor's, keeping its world
        /// pose; e.g. a muzzle under an old "hand.R" moves under the new "hand.R". If no ancestor
        /// matches, it stays put.
        /// </summary>
        static void MoveAttachment(Transform attachment, Transform oldRoot, Dictionary<string, Transform> bones) {
            for (var parent = attachment.parent; parent && parent != oldRoot; parent = parent.parent)
                if (bones.TryGetValue(parent.name, out var bone)) { attachment.SetParent(bone, true); return; }
        }
    }
}
