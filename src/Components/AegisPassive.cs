/*
 * An empty MonoBehaviour with no state or behaviour of its own.
 */
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.Components
{
    public class AegisPassive : MonoBehaviour { }
}
