/*
 * Builds a landing effect from Brother's slam impact prefab. It keeps only the Decal, Sparks and
 * Flash Lines children, removes camera shake and colliders, tints the particles, then makes
 * everything gold through SpartanEffectColors. On failure CreatePrefab logs and returns null. Each
 * spawned instance calls ShieldAttackVisual.CreateLanding in Start with values from its
 * EffectData, then destroys itself after 1.2 seconds.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Mithrix's Slam impact visual, keeping only its decal, sparks and flash
    /// lines and removing its colliders and camera shake.
    /// </summary>
    public class SpartanLandingImpact : MonoBehaviour
    {
        private float age;

        public static GameObject CreatePrefab()
        {
            try
            {
                GameObject source = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherSlamImpact.prefab").WaitForCompletion();
                if (!source)
                {
                    return null;
                }

                GameObject effect = PrefabAPI.InstantiateClone(source, "SpartanLandingImpact", false);
                foreach (Transform child in effect.transform)
                {
                    // Children are matched by exact name, and every other child is disabled.
                    bool authoredSlam = child.name == "Decal" || child.name == "Sparks" ||
                                        child.name == "Flash Lines";
                    child.gameObject.SetActive(authoredSlam);
                }
                foreach (ShakeEmitter shake in effect.GetComponentsInChildren<ShakeEmitter>(true))
                {
                    Object.DestroyImmediate(shake);
                }
                foreach (Collider collider in effect.GetComponentsInChildren<Collider>(true))
                {
                    Object.DestroyImmediate(collider);
                }
                foreach (ParticleSystem particleSystem in effect.GetComponentsInChildren<ParticleSystem>(true))
                {
                    ParticleSystem.MainModule main = particleSystem.main;
                    // Apply later runs Gold on this tint: its maximum channel is 1, so it becomes
                    // (1, 0.72, 0.16, 0.65).
                    main.startColor = new Color(1f, 0.72f, 0.22f, 0.65f);
                }

                EffectComponent component = effect.GetComponent<EffectComponent>();
                if (!component)
                {
                    component = effect.AddComponent<EffectComponent>();
                }
                // Unlike the swing, this effect lets the EffectData scale reach its root.
                component.applyScale = true;
                component.effectIndex = EffectIndex.Invalid;
                component.soundName = "";
                effect.AddComponent<SpartanLandingImpact>();
                SpartanEffectColors.Apply(effect);
                Modules.Content.CreateAndAddEffectDef(effect);
                return effect;
            }
            catch (System.Exception exception)
            {
                UnityEngine.Debug.LogError("[Spartan Visual] Landing effect unavailable: " + exception);
                return null;
            }
        }

        private void Start()
        {
            EffectData data = GetComponent<EffectComponent>().effectData;
            // The origin is raised 0.12 units, and genericFloat is passed through unchanged.
            ShieldAttackVisual.CreateLanding(data.origin + Vector3.up * 0.12f, data.genericFloat, 0.45f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The lifetime is a fixed 1.2 seconds, whatever the EffectData holds.
            if (age >= 1.2f)
            {
                Destroy(gameObject);
            }
        }
    }
}
