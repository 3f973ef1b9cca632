// Small working replacement for the modding library (R2API): prefab cloning and network prefab registration.
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static partial class PrefabAPI
    {
        // Every prefab registered for networking (stand-in: only recorded).
        public static readonly List<GameObject> networkPrefabs = new List<GameObject>();

        // Deep copy of a prefab (or scene object) that is itself a prefab: never ticked, its Awake not run.
        public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork = true)
        {
            // A deep copy that is a prefab from the start, so no Awake/OnEnable runs on it.
            GameObject clone = original.ClonePrefab(name);
            if (registerNetwork)
            {
                RegisterNetworkPrefab(clone);
            }
            return clone;
        }

        public static void RegisterNetworkPrefab(GameObject prefab)
        {
            if (prefab && !networkPrefabs.Contains(prefab))
            {
                networkPrefabs.Add(prefab);
            }
        }
    }
}
