/*
 * Adds a component whose Awake is empty, so it brings no behavior.
 */
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal class SpartanWeaponComponent : MonoBehaviour
    {
        void Awake()
        {
        }
    }
}
