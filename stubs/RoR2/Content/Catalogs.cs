// Stand-in for the game (RoR2): the content catalogs (bodies, masters, survivors, states, effects, unlockables)
// filled from the loaded content packs, and the definitions only they hold.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SurvivorIndex
    {
        None = -1
    }

    public enum UnlockableIndex
    {
        None = -1
    }

    public partial class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public Color primaryColor;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public bool hidden;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    public partial class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public Sprite achievementIcon;
        public bool hidden;
        public UnlockableIndex index = UnlockableIndex.None;
    }

    public partial class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;
        public string prefabName;
        public EffectComponent prefabEffectComponent;
        public VFXAttributes prefabVfxAttributes;

        public EffectDef()
        {
        }

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
            prefabName = prefab ? prefab.name : null;
            prefabEffectComponent = prefab ? prefab.GetComponent<EffectComponent>() : null;
            prefabVfxAttributes = prefab ? prefab.GetComponent<VFXAttributes>() : null;
        }
    }

    public static partial class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = new GameObject[0];

        public static void SetBodyPrefabs(GameObject[] prefabs)
        {
            bodyPrefabs = prefabs.Where(p => p).ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++)
            {
                CharacterBody body = bodyPrefabs[i].GetComponent<CharacterBody>();
                if (body)
                {
                    body.bodyIndex = (BodyIndex)i;
                }
            }
        }

        public static GameObject GetBodyPrefab(BodyIndex index) =>
            (int)index >= 0 && (int)index < bodyPrefabs.Length ? bodyPrefabs[(int)index] : null;

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            for (int i = 0; i < bodyPrefabs.Length; i++)
            {
                if (bodyPrefabs[i].name == bodyName)
                {
                    return (BodyIndex)i;
                }
            }
            return BodyIndex.None;
        }

        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));
    }

    public static partial class MasterCatalog
    {
        private static GameObject[] masterPrefabs = new GameObject[0];

        public static void SetEntries(GameObject[] prefabs)
        {
            masterPrefabs = prefabs.Where(p => p).ToArray();
        }

        /// <summary>
        /// Returns a plain int, -1 when no loaded master prefab has that name, where the game's
        /// MasterCatalog returns its own MasterIndex type.
        /// </summary>
        public static int FindMasterIndex(string name) => Array.FindIndex(masterPrefabs, p => p.name == name);

        public static int FindMasterIndex(GameObject prefab) => Array.IndexOf(masterPrefabs, prefab);

        public static GameObject GetMasterPrefab(int index) =>
            index >= 0 && index < masterPrefabs.Length ? masterPrefabs[index] : null;

        public static GameObject FindMasterPrefab(string name) => GetMasterPrefab(FindMasterIndex(name));

    }

    public static partial class SurvivorCatalog
    {
        private static SurvivorDef[] survivorDefs = new SurvivorDef[0];

        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;

        public static void SetSurvivorDefs(SurvivorDef[] defs)
        {
            survivorDefs = defs.Where(d => d).ToArray();
            for (int i = 0; i < survivorDefs.Length; i++)
            {
                survivorDefs[i].survivorIndex = (SurvivorIndex)i;
                if (string.IsNullOrEmpty(survivorDefs[i].cachedName))
                {
                    survivorDefs[i].cachedName = survivorDefs[i].name;
                }
            }
        }
    }

    public static partial class EffectCatalog
    {
        private static EffectDef[] entries = new EffectDef[0];

        public static void SetEntries(EffectDef[] defs)
        {
            entries = defs.Where(d => d != null && d.prefab).ToArray();
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i].index = (EffectIndex)i;
                entries[i].prefabName = entries[i].prefabName ?? entries[i].prefab.name;
                EffectComponent component = entries[i].prefab.GetComponent<EffectComponent>();
                if (component)
                {
                    component.effectIndex = (EffectIndex)i;
                }
            }
        }
    }

    public static partial class UnlockableCatalog
    {
        private static UnlockableDef[] unlockableDefs = new UnlockableDef[0];

        public static IEnumerable<UnlockableDef> allUnlockables => unlockableDefs;

        public static void SetUnlockableDefs(UnlockableDef[] defs)
        {
            unlockableDefs = defs.Where(d => d).ToArray();
            for (int i = 0; i < unlockableDefs.Length; i++)
            {
                unlockableDefs[i].index = (UnlockableIndex)i;
                if (string.IsNullOrEmpty(unlockableDefs[i].cachedName))
                {
                    unlockableDefs[i].cachedName = unlockableDefs[i].name;
                }
            }
        }

        public static UnlockableDef GetUnlockableDef(string name) =>
            name == null ? null : unlockableDefs.FirstOrDefault(u => u.cachedName == name);

        public static UnlockableDef GetUnlockableDef(UnlockableIndex index) =>
            (int)index >= 0 && (int)index < unlockableDefs.Length ? unlockableDefs[(int)index] : null;
    }

    public static partial class EntityStateCatalog
    {
        private static Type[] stateTypes = new Type[0];

        public static IEnumerable<Type> allStateTypes => stateTypes;

        public static void SetStateTypes(Type[] types)
        {
            stateTypes = types.Where(t => t != null).Distinct().ToArray();
        }
    }

    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public CharacterModel characterModel;

        private void Awake()
        {
            characterModel = GetComponent<CharacterModel>();
        }
    }

    public partial class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
    }

    // Item display rules per model (placeholder: holds its rules, nothing is displayed).
    public partial class ItemDisplayRuleSet : ScriptableObject
    {
        public partial struct KeyAssetRuleGroup
        {
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
    }
}
