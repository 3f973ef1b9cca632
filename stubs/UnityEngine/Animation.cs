// Stand-in for the engine (UnityEngine): Animator, controllers, clips, avatars, curves (data only, no playback)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        /// <summary>
        /// Does nothing here; Unity rebinds the animated properties and meshes.
        /// </summary>
        public void Rebind() { }

        /// <summary>
        /// Any id works here: an unset one reads 0 and setting adds it; Unity only takes parameters
        /// defined in the controller and warns on others.
        /// </summary>
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
    }

    public partial class RuntimeAnimatorController : Object
    {
        internal List<AnimationClip> clips = new List<AnimationClip>();

        public virtual AnimationClip[] animationClips => clips.ToArray();
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public override AnimationClip[] animationClips
        {
            get
            {
                if (!runtimeAnimatorController) return new AnimationClip[0];
                AnimationClip[] list = runtimeAnimatorController.animationClips;
                for (int i = 0; i < list.Length; i++) list[i] = this[list[i]] ?? list[i];
                return list;
            }
        }

        public AnimationClip this[AnimationClip original]
        {
            get => original != null && overrides.TryGetValue(original, out AnimationClip c) ? c : null;
            set { if (original != null) overrides[original] = value; }
        }

        AnimationClip[] Originals() => runtimeAnimatorController ? runtimeAnimatorController.animationClips : new AnimationClip[0];

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            list.Clear();
            foreach (AnimationClip c in Originals()) list.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, this[c]));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> kv in list) this[kv.Key] = kv.Value;
        }
    }

    public partial class Motion : Object { }

    public partial class AnimationClip : Motion
    {
        /// <summary>
        /// Settable here, defaulting to 1; Unity's length is read-only and follows the clip's keys.
        /// </summary>
        public float length { get; set; } = 1f;
        /// <summary>
        /// Does nothing here; Unity writes the clip's values at time onto go.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public partial class Avatar : Object { }

    public static partial class AvatarBuilder
    {
        /// <summary>
        /// Returns an empty named avatar; Unity builds one from go's hierarchy.
        /// </summary>
        public static Avatar BuildGenericAvatar(GameObject go, string rootMotionTransformName) => new Avatar { name = go.name + "Avatar" };
    }

    public partial struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    public partial class AnimationCurve
    {
        Keyframe[] keys_;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public Keyframe[] keys
        {
            get => (Keyframe[])keys_.Clone();
            set { keys_ = (Keyframe[])value.Clone(); Array.Sort(keys_, (a, b) => a.time.CompareTo(b.time)); }
        }

        public int length => keys_.Length;

        // Hermite interpolation with the keys' tangents, clamped outside the key range (as the engine does).
        public float Evaluate(float t)
        {
            if (keys_.Length == 0) return 0f;
            if (t <= keys_[0].time) return keys_[0].value;
            for (int i = 1; i < keys_.Length; i++)
            {
                Keyframe a = keys_[i - 1], b = keys_[i];
                if (t > b.time) continue;
                float dt = b.time - a.time, s = dt > 0f ? (t - a.time) / dt : 1f, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return keys_[keys_.Length - 1].value;
        }
    }
}
