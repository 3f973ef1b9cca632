/*
 * Builds a reusable slash effect by cloning a Brother swing prefab, stripping it down to its
 * SwingTrail child, recolouring it gold and handing it to Modules.Content.CreateAndAddEffectDef.
 * CreatePrefab runs once at setup; on any failure it logs and returns null. Each spawned instance
 * reads its EffectData in Start: genericFloat sets the duration and scale sets the reach. Start
 * builds a shared trail material on first use and rescales the root so the trail's size matches
 * the reach. Update destroys the instance shortly after the clamped lifetime ends.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Visual half of Spartan Bash: Brother's animated swing trail, with its
    /// colliders and extra behaviours removed, recoloured gold and scaled to
    /// the reach passed in the effect data.
    /// </summary>
    public class SpartanBashSwingVisual : MonoBehaviour
    {
        /// <summary>
        /// Seconds since this instance started; Update compares it with lifetime.
        /// </summary>
        private float age;
        /// <summary>
        /// Clamped duration taken from EffectData.genericFloat in Start. It is also a divisor for
        /// the simulation speed, which is one reason it can never reach zero.
        /// </summary>
        private float lifetime;
        /// <summary>
        /// Shared by every instance and built once, from the first instance's renderer, so the
        /// copied texture settings come from that first trail.
        /// </summary>
        private static Material trailMaterial;

        public static GameObject CreatePrefab()
        {
            try
            {
                GameObject source = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherSwing1.prefab").WaitForCompletion();
                // Uses Unity's overloaded bool test, so a missing asset returns null instead of
                // being cloned.
                if (!source)
                {
                    return null;
                }

                GameObject effect = PrefabAPI.InstantiateClone(source, "SpartanMithrixBashSwing", false);

                // Keep the animated slash, but remove every Brother target resolver.
                foreach (Transform child in effect.transform)
                {
                    // Only the child named SwingTrail stays active. Start finds it by the same
                    // name, so renaming either side breaks that lookup.
                    child.gameObject.SetActive(child.name == "SwingTrail");
                }

                // includeInactive is true, so this also reaches colliders on the children just
                // disabled.
                foreach (Collider collider in effect.GetComponentsInChildren<Collider>(true))
                {
                    Object.DestroyImmediate(collider);
                }

                foreach (MonoBehaviour component in effect.GetComponents<MonoBehaviour>())
                {
                    // EffectComponent must survive because Start reads effectData from it. Only
                    // components on the root are checked here.
                    if (!(component is EffectComponent) && !(component is VFXAttributes))
                    {
                        Object.DestroyImmediate(component);
                    }
                }

                EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
                if (!effectComponent)
                {
                    effectComponent = effect.AddComponent<EffectComponent>();
                }

                // With applyScale false, the root scale comes only from the value Start computes
                // from data.scale.
                effectComponent.applyScale = false;
                effectComponent.soundName = "";
                effectComponent.effectIndex = EffectIndex.Invalid;
                effect.AddComponent<SpartanBashSwingVisual>();
                // Recolouring after the stripping means only the surviving renderers and particle
                // systems get gold copies.
                SpartanEffectColors.Apply(effect);

                Modules.Content.CreateAndAddEffectDef(effect);
                UnityEngine.Debug.Log("[Spartan Visual] Native animated Mithrix swing registered; custom static band removed.");
                return effect;
            }
            catch (System.Exception exception)
            {
                // Every failure ends here, so callers must handle a null prefab.
                UnityEngine.Debug.LogError("[Spartan Visual] Bash swing unavailable: " + exception);
                return null;
            }
        }

        private void Start()
        {
            EffectData data = GetComponent<EffectComponent>().effectData;
            // Example: genericFloat 0.5 becomes 0.26 and 0 becomes 0.1.
            lifetime = Mathf.Clamp(data.genericFloat, 0.1f, 0.26f);
            // The two fixed turns apply in the local frame of data.rotation, with the 90 degree
            // pitch innermost, so changing the multiplication order changes the final orientation.
            transform.SetPositionAndRotation(data.origin, data.rotation *
                Quaternion.Euler(0f, 60f, 0f) * Quaternion.Euler(90f, 0f, 0f));

            Transform trailTransform = transform.Find("SwingTrail");
            ParticleSystemRenderer renderer = trailTransform.GetComponent<ParticleSystemRenderer>();
            ParticleSystem particle = trailTransform.GetComponent<ParticleSystem>();
            // Stops and clears the prefab's own emission so that no particle is drawn with the old
            // material or settings; Play at the end restarts it.
            particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            if (!trailMaterial)
            {
                Material source = ShieldAttackVisual.GetEnergyMaterial();
                // If the source is missing, this instance is destroyed and trailMaterial stays
                // null, so the next instance tries again.
                if (!source)
                {
                    UnityEngine.Debug.LogError("[Spartan Visual] Gold swing shader unavailable.");
                    Destroy(gameObject);
                    return;
                }

                trailMaterial = new Material(source)
                {
                    name = "Spartan Gold Animated Mithrix Trail"
                };

                // Copying the original texture with its tiling and offset keeps the slash's shape
                // while the shader changes.
                Material original = renderer.sharedMaterial;
                if (original && original.HasProperty("_MainTex") && original.GetTexture("_MainTex"))
                {
                    trailMaterial.SetTexture("_MainTex", original.GetTexture("_MainTex"));
                    trailMaterial.SetTextureScale("_MainTex", original.GetTextureScale("_MainTex"));
                    trailMaterial.SetTextureOffset("_MainTex", original.GetTextureOffset("_MainTex"));
                }
            }
            renderer.sharedMaterial = trailMaterial;

            ParticleSystem.MainModule main = particle.main;
            float localSize = 1f;
            // localSize estimates the mesh radius. It starts from the distance of the bounds' far
            // corner, for example centre (0,0,0) and extents (1,2,2) give 3. If the mesh is
            // readable, the largest vertex distance replaces that value.
            if (renderer.mesh)
            {
                Bounds bounds = renderer.mesh.bounds;
                localSize = Mathf.Max(0.01f, (bounds.center + new Vector3(
                    Mathf.Abs(bounds.extents.x), Mathf.Abs(bounds.extents.y),
                    Mathf.Abs(bounds.extents.z))).magnitude);
                if (renderer.mesh.isReadable)
                {
                    localSize = 0.01f;
                    foreach (Vector3 vertex in renderer.mesh.vertices)
                    {
                        localSize = Mathf.Max(localSize, vertex.magnitude);
                    }
                }
            }
            // A scale of zero or less falls back to a reach of 8.
            float reach = data.scale > 0f ? data.scale : 8f;
            float emitterSize = Mathf.Max(0.01f, main.startSize.constantMax);
            float emitterScale = Mathf.Max(0.01f, Mathf.Max(trailTransform.localScale.x,
                Mathf.Max(trailTransform.localScale.y, trailTransform.localScale.z)));
            // Example: reach 8, localSize 2, startSize 1 and emitter scale 2 give a root scale of
            // 2. Hierarchy scaling below carries that root scale down to the particles.
            transform.localScale = Vector3.one * (reach / (localSize * emitterSize * emitterScale));

            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Example: a lifetime of 0.2 runs at speed 1 and a lifetime of 0.1 runs at speed 2, so
            // a shorter swing plays faster.
            main.simulationSpeed = 0.2f / lifetime;
            main.startColor = new Color(1f, 0.72f, 0.22f, 0.65f);
            var shape = particle.shape;
            // With the shape module off, particles spawn at the emitter's own position.
            shape.enabled = false;

            var rotation = particle.rotationOverLifetime;
            // Negating the z multiplier reverses the direction of the sweep.
            rotation.zMultiplier = -rotation.zMultiplier;
            particle.Play(true);
            UnityEngine.Debug.Log("[Spartan Visual] Animated Bash trail started; mesh=" +
                (renderer.mesh ? renderer.mesh.name : "none") + "; reach=" + reach);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Keeps the object alive 0.06 seconds past the lifetime before destroying it.
            if (age >= lifetime + 0.06f)
            {
                Destroy(gameObject);
            }
        }
    }
}
