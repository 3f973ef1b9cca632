// Stand-in for the game (RoR2): effects — spawning an effect prefab with its EffectData, effect defs and effect components.
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex
    {
        Invalid = -1
    }

    public partial class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color color = Color.white;
        public float genericFloat;
        public uint genericUInt;
        public Vector3 start;
        public GameObject rootObject;

        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public static partial class EffectManager
    {
        // Stand-in: the last effect instance spawned, for tests.
        public static GameObject lastSpawned;

        // Instantiates the effect at data.origin/rotation (scaled when the EffectComponent asks) with its data set before Start.
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            EffectData data = effectData != null ? effectData.Clone() : new EffectData();
            GameObject effect = Object.Instantiate(effectPrefab, data.origin, data.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = data;
                if (component.applyScale) effect.transform.localScale = Vector3.one * data.scale;
            }
            lastSpawned = effect;
        }
    }

    public partial class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public EffectData effectData;
        public bool applyScale;
        public string soundName;
    }

    public partial class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority
        {
            Low,
            Medium,
            Always
        }

        public VFXPriority vfxPriority;
    }

    public partial class ShakeEmitter : MonoBehaviour
    {
        public float duration = 1f;
        public float radius = 10f;
    }
}
