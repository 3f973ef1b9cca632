/*
 * Builds and registers the Spartan's projectile and effects once, during setup. The spear is a
 * projectile made in code that sticks where it hits and is cleaned up by SpearEmbedding; its ghost
 * is a plain shaft and tip that the visual setup may later replace with the model's own spear.
 * The bash swing, slam wave and landing effects come from their visual classes; the sword-hit and
 * clear impacts are plain registered effects that remove themselves after a moment. Prefabs made
 * here sit under one inactive prefab holder, so they never run in the scene themselves.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using SpartanMod.Survivors.Spartan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanAssets
    {
        public static GameObject spearProjectilePrefab;
        public static GameObject bashSwingEffect;
        public static GameObject swordHitImpactEffect;
        public static GameObject landingImpactEffect;
        public static GameObject clearImpactEffect;
        public static GameObject slamWaveEffect;

        public const float SpearSpeed = 100f;

        private static GameObject holder;

        public static void Init(AssetBundle bundle)
        {
            if (holder)
            {
                return;
            }
            // The holder is itself a prefab: a clone of a blank object, kept inactive.
            GameObject blank = new GameObject();
            holder = PrefabAPI.InstantiateClone(blank, "SpartanAssetsPrefabHolder", false);
            Object.DestroyImmediate(blank);
            holder.SetActive(false);

            spearProjectilePrefab = CreateSpearProjectile();
            swordHitImpactEffect = CreateImpactEffect("SpartanSwordHitImpact");
            clearImpactEffect = CreateImpactEffect("SpartanClearImpact");
            bashSwingEffect = SpartanBashSwingVisual.CreatePrefab();
            slamWaveEffect = SpartanSlamWaveVisual.CreatePrefab();
            landingImpactEffect = SpartanLandingImpact.CreatePrefab();
        }

        private static GameObject CreatePrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            return prefab;
        }

        private static GameObject CreateImpactEffect(string name)
        {
            GameObject effect = CreatePrefab(name);
            EffectComponent effectComponent = effect.AddComponent<EffectComponent>();
            effectComponent.applyScale = true;
            effectComponent.soundName = "";
            effect.AddComponent<ImpactLifetime>();
            Modules.Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// Removes a spawned impact after the same 1.2 seconds the landing effect lasts.
        /// </summary>
        private class ImpactLifetime : MonoBehaviour
        {
            private float age;

            private void Update()
            {
                age += Time.deltaTime;
                if (age >= 1.2f)
                {
                    Destroy(gameObject);
                }
            }
        }

        private static GameObject CreateSpearProjectile()
        {
            GameObject spear = CreatePrefab("SpartanSpearProjectile");
            spear.layer = LayerIndex.projectile.intVal;
            spear.AddComponent<NetworkIdentity>();
            spear.AddComponent<TeamFilter>();

            Rigidbody rigidbody = spear.AddComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            SphereCollider collider = spear.AddComponent<SphereCollider>();
            collider.radius = 0.2f;

            ProjectileController controller = spear.AddComponent<ProjectileController>();
            controller.ghostPrefab = CreateSpearGhost();
            controller.procCoefficient = 1f;
            spear.AddComponent<ProjectileDamage>();
            // Flies straight; the hit deals the damage once, and the spear stays stuck in place.
            spear.AddComponent<ProjectileSimple>().desiredForwardSpeed = SpearSpeed;
            ProjectileSingleTargetImpact impact = spear.AddComponent<ProjectileSingleTargetImpact>();
            impact.destroyWhenNotAlive = false;
            impact.destroyOnWorld = false;
            spear.AddComponent<ProjectileStickOnImpact>();
            spear.AddComponent<SpearEmbedding>();

            PrefabAPI.RegisterNetworkPrefab(spear);
            Modules.Content.AddProjectilePrefab(spear);
            return spear;
        }

        /// <summary>
        /// A shaft along +Z ending in a tip at the front, the way the projectile flies.
        /// </summary>
        private static GameObject CreateSpearGhost()
        {
            GameObject ghost = CreatePrefab("SpartanSpearBasicGhost");
            ghost.AddComponent<ProjectileGhostController>();
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Mesh mesh = cube.GetComponent<MeshFilter>().sharedMesh;
            Object.DestroyImmediate(cube);
            Material material = new Material(Modules.Materials.hotpoo) { name = "matSpartanSpear" };
            AddGhostPart(ghost, "Shaft", mesh, material, new Vector3(0f, 0f, -0.7f), new Vector3(0.05f, 0.05f, 1.4f));
            AddGhostPart(ghost, "Tip", mesh, material, new Vector3(0f, 0f, 0.1f), new Vector3(0.1f, 0.1f, 0.2f));
            return ghost;
        }

        private static void AddGhostPart(GameObject ghost, string name, Mesh mesh, Material material, Vector3 position, Vector3 scale)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(ghost.transform, false);
            part.transform.localPosition = position;
            part.transform.localScale = scale;
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
    }
}
