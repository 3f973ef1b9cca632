/*
 * Builds two gold effect prefabs by cloning the game's own swing and slam effects through
 * Addressables, stripping them down, recoloring them with SpartanEffectColors and registering them
 * as effect defs. Each spawned instance reads its EffectComponent data in Start to place, size and
 * time itself, and destroys itself from Update. SpartanChargeAnimation temporarily puts brace or
 * dash clips in the animator's Roll slot and must be disposed to put the old controller back.
 * SpartanFallTracker sets IgnoreFallDamage until the body has been grounded for 0.3 s.
 * SpartanGaitSpeed damps the walkSpeed animator parameter after the game writes it.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SpartanMod.Survivors.Spartan.Components
{
    // Native animated Mithrix-style swing, recolored gold.
    public class SpartanBashSwingVisual : MonoBehaviour
    {
        /// <summary>
        /// age counts seconds since spawn; lifetime is the clamped duration set in Start, and
        /// Update destroys the instance 0.06 s after it.
        /// </summary>
        float age, lifetime;
        /// <summary>
        /// Shared by every swing instance: the first instance to run Start builds it, and later
        /// ones reuse it along with the texture copied from that first instance's renderer.
        /// </summary>
        static Material trailMaterial;

        /// <summary>
        /// Loads the source prefab synchronously and returns null on any failure, so callers must
        /// handle a missing swing effect.
        /// </summary>
        public static GameObject CreatePrefab()
        {
            try
            {
                var handle = Addressables.LoadAssetAsync<GameObject>(
                    "RoR2/Base/Brother/BrotherSwing1.prefab");
                var source = handle.WaitForCompletion();
                if (!source) return null;
                var prefab = R2API.PrefabAPI.InstantiateClone(source, "SpartanMithrixBashSwing", false);
                // Only the SwingTrail child stays active, and Start looks that child up by the
                // same name.
                foreach (Transform child in prefab.transform)
                    child.gameObject.SetActive(child.name == "SwingTrail");
                // Passing true also removes colliders on inactive children.
                foreach (var collider in prefab.GetComponentsInChildren<Collider>(true))
                    UnityEngine.Object.DestroyImmediate(collider);
                // Only the root's scripts are filtered; scripts on child objects are left in
                // place.
                foreach (var script in prefab.GetComponents<MonoBehaviour>())
                    if (!(script is EffectComponent) && !(script is VFXAttributes))
                        UnityEngine.Object.DestroyImmediate(script);
                var effect = prefab.GetComponent<EffectComponent>();
                if (!effect) effect = prefab.AddComponent<EffectComponent>();
                // applyScale is off because Start computes its own scale from data.scale, and the
                // empty soundName means no sound plays.
                effect.applyScale = false;
                effect.soundName = "";
                effect.effectIndex = EffectIndex.Invalid;
                // Added after the stripping loop, which would otherwise destroy it as just another
                // MonoBehaviour.
                prefab.AddComponent<SpartanBashSwingVisual>();
                // Recoloring happens before registration so every spawned copy inherits the gold
                // materials.
                SpartanEffectColors.Apply(prefab);
                SpartanMod.Modules.Content.CreateAndAddEffectDef(prefab);
                Debug.Log("[Spartan Visual] Native animated Mithrix swing registered; custom static band removed.");
                return prefab;
            }
            catch (Exception e) { Debug.LogError("[Spartan Visual] Bash swing unavailable: " + e); return null; }
        }

        void Start()
        {
            var data = GetComponent<EffectComponent>().effectData;
            // genericFloat carries the requested duration: 0.5 becomes 0.26 and 0 becomes 0.1, so
            // the division in simulationSpeed never sees zero.
            lifetime = Mathf.Clamp(data.genericFloat, 0.1f, 0.26f);
            // The quaternions are multiplied on the right, so the 60° yaw and then the 90° pitch
            // turn about the effect's own axes after the data rotation.
            transform.SetPositionAndRotation(data.origin,
                data.rotation * Quaternion.Euler(0f, 60f, 0f) * Quaternion.Euler(90f, 0f, 0f));
            var swing = transform.Find("SwingTrail");
            var renderer = swing.GetComponent<ParticleSystemRenderer>();
            var particles = swing.GetComponent<ParticleSystem>();
            // Clears anything emitted before the move and rescale; Play at the end restarts the
            // trail with the new settings.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (!trailMaterial)
            {
                var barrier = ShieldAttackVisual.GetEnergyMaterial();
                // When the energy material is unavailable the instance removes itself, and
                // trailMaterial stays null, so the next instance tries again.
                if (!barrier) { Debug.LogError("[Spartan Visual] Gold swing shader unavailable."); Destroy(gameObject); return; }
                    trailMaterial = new Material(barrier) { name = "Spartan Gold Animated Mithrix Trail" };
                // The source texture, scale and offset are copied only when the source material
                // has a texture in _MainTex.
                var source = renderer.sharedMaterial;
                if (source && source.HasProperty("_MainTex") && source.GetTexture("_MainTex"))
                {
                    trailMaterial.SetTexture("_MainTex", source.GetTexture("_MainTex"));
                    trailMaterial.SetTextureScale("_MainTex", source.GetTextureScale("_MainTex"));
                    trailMaterial.SetTextureOffset("_MainTex", source.GetTextureOffset("_MainTex"));
                }
            }
            renderer.sharedMaterial = trailMaterial;
            var main = particles.main;
            // The reach radius defaults to 1 with no mesh. With a mesh it is the length of center
            // plus absolute extents, the far bounds corner: center 0 and extents (2, 0.5, 0) give
            // about 2.06. A readable mesh replaces this with the exact farthest vertex distance,
            // floored at 0.01.
            float mesh = 1f;
            if (renderer.mesh)
            {
                var bounds = renderer.mesh.bounds;
                mesh = Mathf.Max(0.01f, (bounds.center + new Vector3(Mathf.Abs(bounds.extents.x), Mathf.Abs(bounds.extents.y), Mathf.Abs(bounds.extents.z))).magnitude);
                if (renderer.mesh.isReadable)
                {
                    mesh = 0.01f;
                    foreach (var vertex in renderer.mesh.vertices) mesh = Mathf.Max(mesh, vertex.magnitude);
                }
            }
            // Any scale of zero or less falls back to a reach of 8.
            float reach = data.scale > 0f ? data.scale : 8f;
            float size = Mathf.Max(0.01f, main.startSize.constantMax);
            // The 0.01 floors keep the scale divisor above zero. For example, reach 8, mesh 2,
            // start size 1 and child scale 1 give a root scale of 8 / 2 = 4.
            float local = Mathf.Max(0.01f, Mathf.Max(swing.localScale.x, Mathf.Max(swing.localScale.y, swing.localScale.z)));
            // Measure the model, then map its farthest visible point to the requested reach.
            transform.localScale = Vector3.one * (reach / (mesh * size * local));
            // Hierarchy scaling lets the root scale reach the particles, and local simulation
            // keeps already emitted particles moving with the transform.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Playback is stretched so 0.2 s of source simulation spans lifetime: lifetime 0.2
            // gives speed 1, and 0.1 gives speed 2.
            main.simulationSpeed = 0.2f / lifetime;
            // This fixed color replaces the start color that Apply set on the prefab.
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.72f, 0.22f, 0.65f));
            var shape = particles.shape;
            shape.enabled = false;
            var rotation = particles.rotationOverLifetime;
            // Negating the multiplier reverses the direction of spin.
            rotation.zMultiplier = -rotation.zMultiplier;
            particles.Play(true);
            Debug.Log("[Spartan Visual] Animated Bash trail started; mesh=" + (renderer.mesh ? renderer.mesh.name : "none") + "; reach=" + reach);
        }

        void Update()
        {
            age += Time.deltaTime;
            if (age >= lifetime + 0.06f) Destroy(gameObject);
        }
    }

    /// <summary>
    /// Begin returns null when the animator or either clip is missing, or when the controller has
    /// no Roll override slot. Otherwise it installs a new override controller, which Dispose must
    /// later remove.
    /// </summary>
    internal sealed class SpartanChargeAnimation : IDisposable
    {
        Animator animator;
        RuntimeAnimatorController previous;
        AnimatorOverrideController controller;
        /// <summary>
        /// Index of the Roll entry in pairs; it stays -1 until one is found.
        /// </summary>
        int roll = -1;
        readonly List<KeyValuePair<AnimationClip, AnimationClip>> pairs =
            new List<KeyValuePair<AnimationClip, AnimationClip>>();

        public static SpartanChargeAnimation Begin(Animator animator)
        {
            if (!animator || !SpartanVisualSetup.chargeBraceClip || !SpartanVisualSetup.chargeDashClip)
                return null;
            var result = new SpartanChargeAnimation { animator = animator };
            result.previous = animator.runtimeAnimatorController;
            // When the current controller is already an override, the new one wraps its base
            // controller and copies its overrides, so existing clip swaps stay in effect.
            var source = result.previous as AnimatorOverrideController;
            result.controller = new AnimatorOverrideController(
                source ? source.runtimeAnimatorController : result.previous);
            if (source) source.GetOverrides(result.pairs); else result.controller.GetOverrides(result.pairs);
            // When several entries are named Roll, the last one wins.
            for (int i = 0; i < result.pairs.Count; i++)
                if (result.pairs[i].Key && result.pairs[i].Key.name == "Roll") result.roll = i;
            // The unused controller is destroyed before returning, and the animator is left
            // untouched.
            if (result.roll < 0) { UnityEngine.Object.Destroy(result.controller); return null; }
            // The brace clip is set before the controller is assigned, so the first frame already
            // uses it.
            result.SetDash(false);
            animator.runtimeAnimatorController = result.controller;
            return result;
        }

        public void SetDash(bool dash)
        {
            // The Key keeps the original clip and only the Value is swapped; ApplyOverrides pushes
            // the whole list again.
            var original = pairs[roll].Key;
            pairs[roll] = new KeyValuePair<AnimationClip, AnimationClip>(
                original, dash ? SpartanVisualSetup.chargeDashClip : SpartanVisualSetup.chargeBraceClip);
            controller.ApplyOverrides(pairs);
        }

        public void Dispose()
        {
            // The previous controller is restored only if ours is still active, so a controller
            // swapped in by other code stays in place.
            if (animator && animator.runtimeAnimatorController == controller)
                animator.runtimeAnimatorController = previous;
            if (controller) UnityEngine.Object.Destroy(controller);
        }
    }

    // Temporarily samples a looping clip into a bind-pose replica.
    internal sealed class SpartanDisplayPose : MonoBehaviour
    {
        public AnimationClip poseClip;
        Animator animator;
        /// <summary>
        /// Records whether the animator was on when this component was enabled, so OnDisable
        /// re-enables only an animator that had been running.
        /// </summary>
        bool restoreAnimator;

        void OnEnable()
        {
            animator = GetComponent<Animator>();
            restoreAnimator = animator && animator.enabled;
        }

        void LateUpdate()
        {
            if (!poseClip) return;
            // The animator is switched off on every frame so it cannot overwrite the pose.
            // Sampling at time 0 in LateUpdate runs after the animation update.
            if (animator) animator.enabled = false;
            poseClip.SampleAnimation(gameObject, 0f);
        }

        void OnDisable()
        {
            if (animator && restoreAnimator) animator.enabled = true;
        }
    }
    internal static class SpartanEffectColors
    {
        /// <summary>
        /// Keeps only the brightest channel as intensity: (0.2, 0.5, 1, 0.8) gives (1, 0.72, 0.16,
        /// 0.8), and alpha is kept.
        /// </summary>
        static Color Gold(Color color)
        {
            float intensity = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            return new Color(intensity, intensity * 0.72f, intensity * 0.16f, color.a);
        }

        /// <summary>
        /// Builds a new gradient with recolored color keys, and keeps the source's alpha keys and
        /// blend mode.
        /// </summary>
        static Gradient Gold(Gradient source)
        {
            var keys = source.colorKeys;
            for (int i = 0; i < keys.Length; i++) keys[i].color = Gold(keys[i].color);
            var gradient = new Gradient();
            gradient.SetKeys(keys, source.alphaKeys);
            gradient.mode = source.mode;
            return gradient;
        }

        static ParticleSystem.MinMaxGradient Gold(ParticleSystem.MinMaxGradient source)
        {
            switch (source.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Gold(source.color));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(Gold(source.colorMin), Gold(source.colorMax));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(Gold(source.gradientMin), Gold(source.gradientMax));
                default:
                    // The default case covers the single-gradient and random-color modes; the mode
                    // is set again so a random color stays random.
                    return new ParticleSystem.MinMaxGradient(Gold(source.gradient)) { mode = source.mode };
            }
        }

        /// <summary>
        /// Returns null for a null source or with no graphics device. The source is copied through
        /// a temporary linear render texture so even a texture the CPU cannot read can be read
        /// back, and then each pixel is recolored.
        /// </summary>
        static Texture2D GoldRamp(Texture source)
        {
            if (!source || SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
                return null;
            var old = RenderTexture.active;
            var target = RenderTexture.GetTemporary(source.width, source.height, 0,
                RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            try
            {
                Graphics.Blit(source, target);
                RenderTexture.active = target;
                var gold = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false, true);
                gold.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
                gold.Apply();
                var colors = gold.GetPixels();
                for (int i = 0; i < colors.Length; i++) colors[i] = Gold(colors[i]);
                gold.SetPixels(colors);
                gold.wrapMode = source.wrapMode;
                gold.filterMode = source.filterMode;
                gold.name = source.name + " Spartan Gold";
                gold.Apply();
                return gold;
            }
            finally
            {
                // The finally block always restores the previous active target and releases the
                // temporary one, even if reading fails.
                RenderTexture.active = old;
                RenderTexture.ReleaseTemporary(target);
            }
        }

        /// <summary>
        /// Changes the effect in place. Each material on a renderer or decal is replaced by a
        /// recolored copy, so the original assets keep their colors. Particle start colors are
        /// always recolored, and the lifetime and speed color modules only when they are enabled.
        /// </summary>
        public static void Apply(GameObject effect)
        {
            foreach (var rendererSource in effect.GetComponentsInChildren<Renderer>(true))
            {
                var materials = rendererSource.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (!materials[i]) continue;
                    var gold = new Material(materials[i]);
                    gold.name = materials[i].name + " Spartan Gold";
                    // Each color property is changed only where the shader defines it.
                    foreach (var property in new[] { "_Color", "_TintColor", "_EmColor", "_EmissionColor", "_RimColor" })
                        if (gold.HasProperty(property)) gold.SetColor(property, Gold(gold.GetColor(property)));
                    if (gold.HasProperty("_RemapTex"))
                    {
                        var ramp = GoldRamp(gold.GetTexture("_RemapTex"));
                        if (ramp) gold.SetTexture("_RemapTex", ramp);
                    }
                    materials[i] = gold;
                }
                // The edited array is assigned back so the renderer picks up the copies.
                rendererSource.sharedMaterials = materials;
            }
            // Projected decals are component-owned materials; recolor their RGB and gain only.
            foreach (var component in effect.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // The decal type is matched by its full name and its Material field is found by
                // reflection, so no compile-time reference to the type is needed.
                if (!component || component.GetType().FullName != "ThreeEyedGames.Decal") continue;
                var field = component.GetType().GetField("Material",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                var material = field?.GetValue(component) as Material;
                if (!material) continue;
                var gold = new Material(material);
                gold.name = material.name + " Spartan Gold Decal";
                foreach (var property in new[] { "_Color", "_TintColor", "_EmColor", "_EmissionColor", "_RimColor" })
                    if (gold.HasProperty(property)) gold.SetColor(property, Gold(gold.GetColor(property)));
                if (gold.HasProperty("_RemapTex"))
                {
                    var ramp = GoldRamp(gold.GetTexture("_RemapTex"));
                    if (ramp) gold.SetTexture("_RemapTex", ramp);
                }
                // The copy is written back through the same field.
                field.SetValue(component, gold);
                Debug.Log("[Spartan Visual] Recolored projected decal: " + gold.name);
            }
            // Particle systems store colors separately from their renderer material.
            foreach (var particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = particles.main;
                main.startColor = Gold(main.startColor);
                var lifetime = particles.colorOverLifetime;
                if (lifetime.enabled) lifetime.color = Gold(lifetime.color);
                var speed = particles.colorBySpeed;
                if (speed.enabled) speed.color = Gold(speed.color);
            }
        }
    }

    // Tracks vertical displacement continuously through airborne physics passes.
    public class SpartanFallTracker : MonoBehaviour
    {
        CharacterBody body;
        CharacterMotor motor;
        bool protecting, ownedFlag;
        float groundedTime;
        /// <summary>
        /// Highest core height since the body last touched the ground; it resets to the current
        /// height on every grounded tick.
        /// </summary>
        public float airPeak { get; private set; }

        void Awake() { body = GetComponent<CharacterBody>(); motor = GetComponent<CharacterMotor>(); }

        /// <summary>
        /// The first call records whether the flag was off, so ClearProtection removes only a flag
        /// this component added. Repeated calls keep that record and restart the grounded timer.
        /// </summary>
        public void ProtectLanding()
        {
            if (!protecting) ownedFlag = (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0;
            protecting = true;
            groundedTime = 0f;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
        }

        void FixedUpdate()
        {
            if (!body || !motor) return;
            // The peak is tracked whether or not protection is active.
            if (motor.isGrounded) airPeak = body.corePosition.y;
            else airPeak = Mathf.Max(airPeak, body.corePosition.y);
            if (!protecting) return;
            // Only consecutive grounded ticks count; any airborne tick resets the timer. At 0.02 s
            // per tick, 15 grounded ticks reach 0.30 and protection ends.
            groundedTime = motor.isGrounded ? groundedTime + Time.fixedDeltaTime : 0f;
            // Remain protected across the landing tick; stale airborne falls rebuild their peak.
            if (groundedTime >= 0.30f) ClearProtection();
        }

        void ClearProtection()
        {
            if (body && ownedFlag) body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            protecting = false;
            ownedFlag = false;
        }

        /// <summary>
        /// Protection is cleared on destruction so an added flag is not left set.
        /// </summary>
        void OnDestroy() { if (protecting) ClearProtection(); }
    }
    internal static class SpartanGaitSpeed
    {
        // Dampen extreme Spartan move-speed values only in vanilla's physical
        // animation parameter. CharacterDirection.moveSpeed remains network-faithful.
        static bool initialized;

        /// <summary>
        /// The initialized flag keeps the hook from being attached twice; Shutdown detaches it only
        /// once.
        /// </summary>
        internal static void Initialize()
        {
            if (initialized)
                return;

            On.EntityStates.BaseCharacterMain.UpdateAnimationParameters += Adjust;
            initialized = true;
        }

        internal static void Shutdown()
        {
            if (!initialized)
                return;

            On.EntityStates.BaseCharacterMain.UpdateAnimationParameters -= Adjust;
            initialized = false;
        }

        /// <summary>
        /// Speeds at or below baseline, or any speed with a baseline of zero or less, pass through
        /// unchanged. For example, baseline 7 and speed 14 give ratio 2, so the result is 7 × 1.35
        /// = 9.45. The 1.65 cap is reached at a ratio of about 2.86.
        /// </summary>
        internal static float ScaledSpeed(float speed, float baseline)
        {
            if (baseline <= 0f || speed <= baseline) return speed;
            float ratio = speed / baseline;
            // Preserve early Spartan speed-ups, damp only the extreme tail.
            return baseline * Mathf.Min(1.65f, 1f + (ratio - 1f) * 0.35f);
        }

        static void Adjust(On.EntityStates.BaseCharacterMain.orig_UpdateAnimationParameters orig,
            EntityStates.BaseCharacterMain self)
        {
            // The original runs first, so this overwrites the walkSpeed it has just written.
            orig(self);
            var body = self.characterBody;
            if (!body || body.baseNameToken != "INSANITY_SPARTAN_NAME" ||
                !body.modelLocator || !body.modelLocator.modelTransform) return;
            var animator = body.modelLocator.modelTransform.GetComponent<Animator>();
            if (!animator) return;
            // The baseline uses base move speed, so any speed gained above it, times the sprint
            // multiplier while sprinting, counts toward the damped part.
            float baseline = body.baseMoveSpeed *
                (body.isSprinting ? body.sprintingSpeedMultiplier : 1f);
            float speed = animator.GetFloat(RoR2.AnimationParameters.walkSpeed);
            animator.SetFloat(RoR2.AnimationParameters.walkSpeed, ScaledSpeed(speed, baseline));
        }
    }
    // Reuse Mithrix's native slam FX/shader for the landing.
    public class SpartanLandingImpact : MonoBehaviour
    {
        /// <summary>
        /// Seconds since spawn; the instance is destroyed at 1.2 s.
        /// </summary>
        float age;
        public static GameObject CreatePrefab()
        {
            try
            {
                var handle = Addressables.LoadAssetAsync<GameObject>(
                    "RoR2/Base/Brother/BrotherSlamImpact.prefab");
                var source = handle.WaitForCompletion();
                if (!source) return null;
                var prefab = R2API.PrefabAPI.InstantiateClone(source, "SpartanLandingImpact", false);
                // Only the three named children stay active.
                foreach (Transform child in prefab.transform)
                    child.gameObject.SetActive(child.name == "Decal" || child.name == "Sparks" ||
                        child.name == "Flash Lines");
                foreach (var shake in prefab.GetComponentsInChildren<ShakeEmitter>(true))
                    UnityEngine.Object.DestroyImmediate(shake);
                foreach (var collider in prefab.GetComponentsInChildren<Collider>(true))
                    UnityEngine.Object.DestroyImmediate(collider);
                // Without true, only active particle systems get this color. Apply then passes it
                // through Gold, so (1, 0.72, 0.22, 0.65) becomes (1, 0.72, 0.16, 0.65).
                foreach (var particles in prefab.GetComponentsInChildren<ParticleSystem>())
                {
                    var main = particles.main;
                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.72f, 0.22f, 0.65f));
                }
                var effect = prefab.GetComponent<EffectComponent>();
                if (!effect) effect = prefab.AddComponent<EffectComponent>();
                // Unlike the swing, this effect lets EffectComponent use the effect data's scale.
                effect.applyScale = true;
                effect.effectIndex = EffectIndex.Invalid;
                effect.soundName = "";
                prefab.AddComponent<SpartanLandingImpact>();
                SpartanEffectColors.Apply(prefab);
                SpartanMod.Modules.Content.CreateAndAddEffectDef(prefab);
                return prefab;
            }
            catch (Exception e) { Debug.LogError("[Spartan Visual] Landing effect unavailable: " + e); return null; }
        }

        void Start()
        {
            var data = GetComponent<EffectComponent>().effectData;
            // genericFloat from the effect data is passed on unchanged, and the point is raised
            // 0.12 units.
            ShieldAttackVisual.CreateLanding(data.origin + Vector3.up * 0.12f,
                data.genericFloat, 0.45f);
        }

        void Update()
        {
            age += Time.deltaTime;
            if (age >= 1.20f) Destroy(gameObject);
        }
    }
}
