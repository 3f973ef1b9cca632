// Stand-in for the game (RoR2): damage descriptions (DamageInfo, damage types, procs, DoT ids).
using System;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Only a few of the game's damage type flags are declared here; the game's other flags have no
    /// name in this stub.
    /// </summary>
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1u << 0,
        BypassArmor = 1u << 1,
        Stun1s = 1u << 5,
        FallDamage = 1u << 20
    }

    [Flags]
    public enum DamageSource : uint
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
        Equipment = 16
    }

    public partial struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageSource = damageSource;
        }

        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageSource.NoneSpecified);

        public static DamageTypeCombo operator |(DamageTypeCombo combo, DamageType damageType)
        {
            combo.damageType |= damageType;
            return combo;
        }

        public override string ToString() => damageType + "/" + damageSource;
    }

    public enum DamageColorIndex : byte
    {
        Default,
        Poison,
        Heal,
        Item,
        WeakPoint
    }

    public partial struct ProcChainMask
    {
        public uint mask;
    }

    public partial class DotController : MonoBehaviour
    {
        public enum DotIndex
        {
            None = -1,
            Bleed,
            Burn,
            /// <summary>
            /// Count is 2 in this stub, while the game declares more damage-over-time kinds ahead
            /// of Count, so Count has a different value there.
            /// </summary>
            Count
        }
    }

    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        AlwaysHitSelf
    }

    public partial class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public bool rejected;
        public bool canRejectForce = true;
    }

    // Stand-in: what one TakeDamage call did (last result is kept on the victim's HealthComponent).
    public partial class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody;
        public CharacterBody attackerBody;
        public float damageDealt;
        public bool killed;
    }
}
