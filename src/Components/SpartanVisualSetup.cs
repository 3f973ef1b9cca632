/*
 * Replaces the character's visual model with one loaded from an asset bundle, moves bones, child
 * locator entries, hurtboxes and animation onto the new rig, and gives its meshes opaque
 * game-shader materials. Apply snapshots each state it changes into a restore closure first, so
 * any exception rolls the model back and returns false. The old armature and renderers stay in the
 * hierarchy but hidden, with a guard re-hiding them every frame. A one-time hook dims the healing
 * flash on installed models, and UpdateThrownSpear rebuilds the spear projectile's ghost from the
 * carried spear meshes.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace SpartanMod.Survivors.Spartan.Components {
/// <summary>
/// The bundle and charge clips are static, shared by every model this is applied to.
/// </summary>
static class SpartanVisualSetup {
static AssetBundle bundle;
/// <summary>
/// Set from the bundle's Spartan_ChargeBrace and Spartan_ChargeDash clips on each install, and null
/// when the bundle lacks them.
/// </summary>
internal static AnimationClip chargeBraceClip;
internal static AnimationClip chargeDashClip;

public static bool Apply(CharacterModel model) {
    // Returns false without changes when the model is missing or already has the SpartanVisual
    // child, so a second call installs nothing.
    if (!model || model.transform.Find("SpartanVisual")) return false;
    // The config entry is bound on every call and defaults to enabled; turning it off leaves the
    // original visuals.
    if (!SpartanPlugin.instance.Config.Bind("Visual Test", "Enable Spartan model", true, "Use the first custom Spartan model. Disable to return to the tutorial visuals.").Value) return false;
    GameObject visual = null;
    Transform legacyArmature = null;
    Action restoreLegacyArmature = null;
    try {
        if (!bundle) {
            string bundlePath = Path.Combine(Path.GetDirectoryName(SpartanPlugin.instance.Info.Location), "AssetBundles", "spartanvisualtest");
            if (!File.Exists(bundlePath)) { Debug.LogWarning("[Spartan Visual] Bundle missing; keeping the tutorial model: " + bundlePath); return false; }
            bundle = AssetBundle.LoadFromFile(bundlePath);
        }
        if (!bundle) return false;
        var template = bundle.LoadAsset<GameObject>("SpartanInGameVisual");
        var baseAnimator = model.GetComponent<Animator>();
        // Nothing has been created yet at this point, so there is nothing to undo.
        if (!template || !baseAnimator || !baseAnimator.runtimeAnimatorController) {
            Debug.LogWarning("[Spartan Visual] Model or template animator not found; keeping the tutorial model.");
            return false;
        }
        visual = UnityEngine.Object.Instantiate(template);
        visual.name = "SpartanVisual";
        visual.transform.SetParent(model.transform, false);
        visual.transform.localPosition = Vector3.zero;
        visual.transform.localRotation = Quaternion.identity;
        visual.transform.localScale = Vector3.one;
        if (visual.transform.parent != model.transform)
            throw new InvalidOperationException("Spartan visual was not attached to the character prefab.");
        // The template's own Animator is removed so the character's existing Animator, rebound
        // below, is the only one driving the bones.
        var unusedAnimator = visual.GetComponent<Animator>();
        if (unusedAnimator) UnityEngine.Object.DestroyImmediate(unusedAnimator);
        var oldArmature = model.transform.Find("Armature");
        var sourceArmature = visual.transform.Find("Armature");
        if (!oldArmature || !sourceArmature) { UnityEngine.Object.DestroyImmediate(visual); return false; }
        // Bones are matched by name; duplicate names in the new rig make ToDictionary throw, which
        // the catch turns into a false return.
        var bones = sourceArmature.GetComponentsInChildren<Transform>(true).ToDictionary(t => t.name, t => t);
        // Taken before any change, so it holds only the original renderers and none of the new
        // model's.
        var oldRenderers = model.GetComponentsInChildren<Renderer>(true)
            .Where(r => !r.transform.IsChildOf(visual.transform)).ToArray();
        // From here on the catch must destroy the new armature itself, because once moved to the
        // model it is no longer under visual.
        legacyArmature = sourceArmature;
        var restoreTransforms = new List<Action>();
        // Records each old transform's parent and local pose, because attachments are reparented
        // into the new rig below and must go back if setup fails.
        foreach (var old in oldArmature.GetComponentsInChildren<Transform>(true)) {
            var parent = old.parent;
            var localPosition = old.localPosition;
            var localRotation = old.localRotation;
            var localScale = old.localScale;
            restoreTransforms.Add(() => {
                if (old) { old.SetParent(parent, false); old.localPosition = localPosition; old.localRotation = localRotation; old.localScale = localScale; }
            });
        }
        var priorInfos = model.baseRendererInfos;
        var priorMain = model.mainSkinnedMeshRenderer;
        var priorController = baseAnimator.runtimeAnimatorController;
        var priorAvatar = baseAnimator.avatar;
        var priorLocator = model.GetComponent<ChildLocator>();
        var priorPairs = priorLocator ? priorLocator.transformPairs.ToArray() : null;
        var priorEnabled = oldRenderers.Select(r => r.enabled).ToArray();
        // Runs only from the catch, putting back transforms, the armature name, locator pairs,
        // renderer infos, animator settings and renderer enabled flags.
        restoreLegacyArmature = () => {
            foreach (var restore in restoreTransforms) restore();
            oldArmature.name = "Armature";
            if (priorLocator) priorLocator.transformPairs = priorPairs;
            model.baseRendererInfos = priorInfos;
            model.mainSkinnedMeshRenderer = priorMain;
            baseAnimator.runtimeAnimatorController = priorController;
            baseAnimator.avatar = priorAvatar;
            for (int i = 0; i < oldRenderers.Length; i++) if (oldRenderers[i]) oldRenderers[i].enabled = priorEnabled[i];
        };
        // Renaming leaves only one child called Armature under the model once the new one is moved
        // in, so name lookups find the new rig.
        oldArmature.name = "SpartanLegacyArmature";
        sourceArmature.SetParent(model.transform, false);
        var locator = model.GetComponent<ChildLocator>();
        if (locator) {
            var pairs = locator.transformPairs;
            // An entry pointing into the old rig moves to the same-named new bone; an entry with
            // no counterpart, such as a marker object under a bone, is reparented onto the new
            // bone matching its nearest named ancestor.
            for (int i = 0; i < pairs.Length; i++) {
                var transform = pairs[i].transform;
                if (!transform || !transform.IsChildOf(oldArmature)) continue;
                if (bones.TryGetValue(transform.name, out var replacement)) pairs[i].transform = replacement;
                else MoveAttachment(transform, oldArmature, bones);
            }
            locator.transformPairs = pairs;
        }
        // Hurtboxes move the same way so hit detection follows the new bones.
        foreach (var hurtbox in oldArmature.GetComponentsInChildren<HurtBox>(true))
            MoveAttachment(hurtbox.transform, oldArmature, bones);

        var spartaController = bundle.LoadAsset<RuntimeAnimatorController>("animSpartanGame");
        // The bundle's controller is used when present, otherwise the existing one is wrapped, so
        // both cases go through the same override list.
        var overrides = new AnimatorOverrideController(spartaController ? spartaController : baseAnimator.runtimeAnimatorController);
        // Clips named Spartan_X are keyed by X, for example Spartan_ChargeDash under ChargeDash,
        // and replace the slot whose original clip is named X; duplicate names throw.
        var sourceClips = bundle.LoadAllAssets<AnimationClip>()
            .Where(c => c.name.StartsWith("Spartan_"))
            .ToDictionary(c => c.name.Substring("Spartan_".Length), c => c);
        sourceClips.TryGetValue("ChargeBrace", out chargeBraceClip);
        sourceClips.TryGetValue("ChargeDash", out chargeDashClip);
        var clipOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        overrides.GetOverrides(clipOverrides);
        int replacedClips = 0;
        // Slots without a same-named bundle clip keep their original clip; replacedClips only
        // feeds the log line.
        for (int i = 0; i < clipOverrides.Count; i++) {
            if (clipOverrides[i].Key && sourceClips.TryGetValue(clipOverrides[i].Key.name, out var replacement)) {
                clipOverrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(clipOverrides[i].Key, replacement);
                replacedClips++;
            }
        }
        overrides.ApplyOverrides(clipOverrides);
        // The unbound prefab humanoid has no articulated bone; use an explicit generic rig.
        baseAnimator.runtimeAnimatorController = overrides;
        // The generic avatar is built from the whole model hierarchy with ROOT as root bone, and
        // Rebind makes the Animator resolve its bindings against the moved bones.
        baseAnimator.avatar = AvatarBuilder.BuildGenericAvatar(model.gameObject, "ROOT");
        baseAnimator.Rebind();

        // New objects take the first old renderer's layer, or the model's layer when there is
        // none, so they render where the old model did.
        int visualLayer = oldRenderers.Length > 0 ? oldRenderers[0].gameObject.layer : model.gameObject.layer;
        foreach (var transform in visual.GetComponentsInChildren<Transform>(true)) transform.gameObject.layer = visualLayer;
        // Moved hurtboxes keep their own layer so hits still find them.
        foreach (var transform in sourceArmature.GetComponentsInChildren<Transform>(true)) if (!transform.GetComponent<HurtBox>()) transform.gameObject.layer = visualLayer;

        // The legacy Sucker rig stays in the hierarchy for bone/attachment compatibility, but its final skinner must not render.
        foreach (var renderer in oldRenderers)
            renderer.enabled = false;
        var renderers = visual.GetComponentsInChildren<Renderer>(true);
        // The lighting template is the first old material using the character shader; with none
        // found, fresh materials are built from the shader itself.
        ApplyGameMaterials(renderers, oldRenderers.SelectMany(r => r.sharedMaterials).FirstOrDefault(m => m && m.shader == Modules.Materials.hotpoo));
        // Renderer infos now list only the new renderers, each defaulting to the replacement
        // material just assigned.
        model.baseRendererInfos = renderers.Select(r => new CharacterModel.RendererInfo {
            renderer = r,
            defaultMaterial = r.sharedMaterial,
            defaultShadowCastingMode = ShadowCastingMode.On,
            ignoreOverlays = false
        }).ToArray();
        model.mainSkinnedMeshRenderer = renderers.OfType<SkinnedMeshRenderer>().FirstOrDefault();
        // Final check that renderers and rig sit under the character; failing it rolls everything
        // back.
        if (renderers.Length == 0 || renderers.Any(r => !r.transform.IsChildOf(model.transform)) || sourceArmature.parent != model.transform)
            throw new InvalidOperationException("Spartan renderers or rig are outside the character prefab.");
        // Old renderers are disabled every LateUpdate, so anything that turns them back on is
        // undone the same frame.
        visual.AddComponent<SpartanLegacyRendererGuard>().renderers = oldRenderers;
        // The static flag keeps the hook from being added more than once, however many models are
        // installed.
        if (!healingFlashHooked) {
            On.RoR2.CharacterModel.UpdateMaterials += SoftenHealingFlash;
            healingFlashHooked = true;
        }
        Debug.Log("[Spartan Visual] Installed model; renderers=" + renderers.Length + "; overridden clips=" + replacedClips);
        return true;
    } catch (Exception ex) {
        // Restore runs first so moved attachments return to the old rig before the new armature,
        // and anything still parented to it, is destroyed.
        restoreLegacyArmature?.Invoke();
        if (legacyArmature) UnityEngine.Object.DestroyImmediate(legacyArmature.gameObject);
        if (visual) UnityEngine.Object.DestroyImmediate(visual);
        Debug.LogError("[Spartan Visual] Model setup failed: " + ex);
        return false;
    }
}

/// <summary>
/// Gives every material slot an opaque material on the game's character shader, tinted with the
/// source color, then assigns the slots back.
/// </summary>
static void ApplyGameMaterials(Renderer[] renderers, Material lightingTemplate) {
    var shader = Modules.Materials.hotpoo;
    if (!shader) throw new InvalidOperationException("RoR2 character shader was not found.");
    // Each source material is converted once; renderers sharing it share the same replacement.
    var replacements = new Dictionary<Material, Material>();
    foreach (var renderer in renderers) {
        var slots = renderer.sharedMaterials;
        for (int i = 0; i < slots.Length; i++) {
            var source = slots[i];
            if (!source) continue;
            if (!replacements.TryGetValue(source, out var replacement)) {
                // Alpha is forced to 1 so every replacement is opaque.
                var color = source.HasProperty("_Color") ? source.GetColor("_Color") : Color.white;
                color.a = 1f;
                // Copying the template keeps its other shader settings; the properties below then
                // override color, texture, emission and transparency.
                replacement = lightingTemplate ? new Material(lightingTemplate) : new Material(shader);
                replacement.name = source.name + " Spartan Game";
                replacement.renderQueue = (int)RenderQueue.Geometry;
                replacement.SetColor("_Color", color);
                // A white main texture makes the surface a flat tint of the source color.
                replacement.SetTexture("_MainTex", Texture2D.whiteTexture);
                replacement.SetInt("_Cull", (int)CullMode.Off);
                replacement.SetFloat("_NormalStrength", 0f);
                replacement.SetFloat("_SpecularStrength", 0.15f);
                replacement.SetFloat("_Fade", 1f);
                // Fade, dither and alpha-blend settings are turned off so the material never
                // renders see-through.
                replacement.SetFloat("_DitherOn", 0f);
                replacement.DisableKeyword("DITHER");
                replacement.DisableKeyword("_ALPHABLEND_ON");
                replacement.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // Emission reuses the base color: eye and tip get power 1.0, suit and cloth 0.08,
                // everything else 0.18.
                bool emissive = source.name == "eye" || source.name == "tip";
                replacement.SetTexture("_EmTex", Texture2D.whiteTexture);
                replacement.SetColor("_EmColor", color);
                replacement.SetFloat("_EmPower", emissive ? 1.0f : (source.name == "suit" || source.name == "cloth" ? 0.08f : 0.18f));
                replacements.Add(source, replacement);
            }
            slots[i] = replacement;
        }
        // sharedMaterials returns a copy of the array, so the edited slots take effect only when
        // assigned back.
        renderer.sharedMaterials = slots;
    }
    Debug.Log("[Spartan Visual] Applied opaque RoR2 character materials: " + replacements.Count);
}

// ROR-A-HG's maximum healing color is too strong on very light, low-roughness materials.
static readonly MaterialPropertyBlock healingFlashProperties = new MaterialPropertyBlock();
static bool healingFlashHooked;

/// <summary>
/// Runs after the game's material update on every model, but only changes those carrying
/// SpartanVisual.
/// </summary>
static void SoftenHealingFlash(On.RoR2.CharacterModel.orig_UpdateMaterials orig, CharacterModel model) {
    // The original runs first so the flash color it wrote into each property block is what gets
    // scaled.
    orig(model);
    if (!model.body || !model.body.healthComponent || !model.transform.Find("SpartanVisual")) return;
    var health = model.body.healthComponent;
    // Heal flash fades over 0.35 s along a square root, damage flash over 0.15 s; 0.1 s after a
    // heal gives sqrt(1 - 0.1/0.35) ≈ 0.85, and with no hit in the last 0.15 s the damage value
    // clamps to 0, so the heal wins and is dimmed.
    float targetHealFlash = Mathf.Sqrt(Mathf.Clamp01(1f - health.timeSinceLastHeal / 0.35f));
    float targetDamageFlash = Mathf.Clamp01(1f - health.timeSinceLastHit / 0.15f);
    // When the damage flash is as strong or stronger, nothing is changed.
    if (targetHealFlash <= targetDamageFlash) return;
    int colorId = Shader.PropertyToID("_FlashColor");
    foreach (var info in model.baseRendererInfos) {
        if (!info.renderer) continue;
        healingFlashProperties.Clear();
        info.renderer.GetPropertyBlock(healingFlashProperties);
        var color = healingFlashProperties.GetColor(colorId);
        // RGB drops to 20% with alpha kept, so a full flash color becomes one fifth as bright.
        color.r *= 0.2f;
        color.g *= 0.2f;
        color.b *= 0.2f;
        healingFlashProperties.SetColor(colorId, color);
        info.renderer.SetPropertyBlock(healingFlashProperties);
    }
}

/// <summary>
/// Rebuilds the spear projectile's ghost from the four carried Spear 1 meshes, turned so the point
/// leads; any failure keeps the previous ghost.
/// </summary>
public static void UpdateThrownSpear(CharacterModel model) {
    GameObject projectileVisual = null;
    try {
        // The change lands on the shared projectile prefab, so every spear fired afterwards uses
        // the new ghost.
        var projectile = SpartanAssets.spearProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>();
        var parts = model.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(r => r.name.StartsWith("Spear 1 ")).ToArray();
        // Exactly four matching skinned renderers are required; any other count throws before
        // anything is built.
        if (parts.Length != 4) throw new InvalidOperationException("Expected shaft, tip and two collars.");
        projectileVisual = new GameObject("SpartanSpearGhost");
        projectileVisual.transform.SetParent(projectile.ghostPrefab.transform.parent, false);
        projectileVisual.AddComponent<RoR2.Projectile.ProjectileGhostController>();
        // Base and tip are fixed points in mesh space; their difference (0.51, 1.34, 0) has length
        // about 1.43, so axis is about (0.36, 0.93, 0).
        var shaftBase = new Vector3(-0.2f, 0.9f, -0.335f);
        var tip = new Vector3(0.31f, 2.24f, -0.335f);
        var axis = (tip - shaftBase).normalized;
        // visualFront, 0.2 past the tip, becomes the ghost origin, and the rotation turns the axis
        // onto +Z, so the shaft trails along -Z.
        var visualFront = tip + axis * 0.2f;
        var visualBasis = Quaternion.FromToRotation(axis, Vector3.forward);
        foreach (var source in parts) {
            var mesh = UnityEngine.Object.Instantiate(source.sharedMesh);
            mesh.name = source.name + " Projectile";
            var vertices = mesh.vertices;
            var normals = mesh.normals;
            // Vertices are shifted then rotated; normals are only rotated, since directions do not
            // move with the origin.
            for (int i = 0; i < vertices.Length; i++) vertices[i] = visualBasis * (vertices[i] - visualFront);
            for (int i = 0; i < normals.Length; i++) normals[i] = visualBasis * normals[i];
            mesh.vertices = vertices;
            mesh.normals = normals;
            // Bounds are recomputed because the vertices moved; otherwise culling would use the
            // old box.
            mesh.RecalculateBounds();
            var part = new GameObject(source.name);
            part.transform.SetParent(projectileVisual.transform, false);
            part.layer = source.gameObject.layer;
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = part.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = source.sharedMaterials;
            renderer.shadowCastingMode = ShadowCastingMode.On;
        }
        // The ghost must hold exactly four renderers and no colliders before it replaces the old
        // one.
        if (projectileVisual.GetComponentsInChildren<Renderer>(true).Length != 4 || projectileVisual.GetComponentsInChildren<Collider>(true).Length != 0)
            throw new InvalidOperationException("Projectile visual validation failed.");
        // Assigned last, so a throw anywhere above leaves the prefab's old ghost in place.
        projectile.ghostPrefab = projectileVisual;
        Debug.Log("[Spartan Visual] Thrown spear uses carried spear meshes; parts=4; point aligned with projectile.");
    } catch (Exception ex) {
        if (projectileVisual) UnityEngine.Object.DestroyImmediate(projectileVisual);
        Debug.LogError("[Spartan Visual] Keeping previous thrown spear: " + ex);
    }
}
/// <summary>
/// Walks up from the parent to the old root and reparents onto the first new bone matching an
/// ancestor's name, keeping world pose; with no match the attachment stays put.
/// </summary>
static void MoveAttachment(Transform attachment, Transform oldRoot, Dictionary<string, Transform> bones) {
    for (var ancestor = attachment.parent; ancestor && ancestor != oldRoot; ancestor = ancestor.parent)
        if (bones.TryGetValue(ancestor.name, out var bone)) { attachment.SetParent(bone, true); return; }
}
}
}
