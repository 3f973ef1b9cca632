/*
 * Defines a MonoBehaviour whose only method, Awake, has an empty body.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace SpartanMod.Survivors.Spartan.Components {
    internal class SpartanWeaponComponent : MonoBehaviour {
        void Awake() {}
    }
}
