// Stand-in for the game (RoR2): layers, utilities (sounds, rolls), animation ids, instance tracking and global hit/death events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial struct LayerIndex
    {
        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex body = new LayerIndex(8);
        public static readonly LayerIndex entityPrecise = new LayerIndex(9);
        public static readonly LayerIndex projectile = new LayerIndex(10);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex collideWithCharacterHullOnly = new LayerIndex(13);

        readonly int index;

        LayerIndex(int index)
        {
            this.index = index;
        }

        public int intVal => index;
        public LayerMask mask => (LayerMask)(1 << index);
        public LayerMask collisionMask => (LayerMask)CharacterMotor.collisionMask;
    }

    public static partial class Util
    {
        /// <summary>
        /// All three PlaySound overloads here play nothing and return 0. The game posts the named
        /// sound event on the object and returns its playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0u;

        public static uint PlaySound(string soundString, GameObject gameObject, string RTPCstring, float RTPCvalue) => 0u;

        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => 0u;

        // Rolls are deterministic in the stand-in: a chance of 100% or more succeeds, anything less fails.
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null) => percentChance >= 100f;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards)
        {
            return forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;
        }
    }

    public static partial class AnimationParameters
    {
        public static readonly int walkSpeed = Animator.StringToHash("walkSpeed");
        public static readonly int isGrounded = Animator.StringToHash("isGrounded");
        public static readonly int isSprinting = Animator.StringToHash("isSprinting");
        public static readonly int isMoving = Animator.StringToHash("isMoving");
    }

    public static partial class InstanceTracker
    {
        static class Store<T>
        {
            public static readonly List<T> list = new List<T>();
        }

        public static void Add<T>(T instance) where T : class
        {
            if (!Store<T>.list.Contains(instance)) Store<T>.list.Add(instance);
        }

        public static void Remove<T>(T instance) where T : class
        {
            Store<T>.list.Remove(instance);
        }

        public static List<T> GetInstancesList<T>() where T : class => Store<T>.list;
    }

    // Global hit and death events (a plain singleton in the stand-in).
    public partial class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();

        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;
        // Stand-in: every OnHitEnemy / OnHitAll call, for tests and logs.
        public static event Action<DamageInfo, GameObject> onHitEnemyStandIn;
        public static event Action<DamageInfo, GameObject> onHitAllStandIn;

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
            onHitEnemyStandIn?.Invoke(damageInfo, victim);
        }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
            onHitAllStandIn?.Invoke(damageInfo, hitObject);
        }

        internal void OnDamageDealt(DamageReport report)
        {
            onServerDamageDealt?.Invoke(report);
        }

        internal void OnCharacterDeath(DamageReport report)
        {
            onCharacterDeathGlobal?.Invoke(report);
        }
    }
}

// Orb, PointSoundManager and NodeGraph stay empty: the mod imports their namespaces and uses no member.
namespace RoR2.Orbs
{
    public abstract partial class Orb
    {
    }
}

namespace RoR2.Audio
{
    public static partial class PointSoundManager
    {
    }
}

namespace RoR2.Navigation
{
    public partial class NodeGraph
    {
    }
}
