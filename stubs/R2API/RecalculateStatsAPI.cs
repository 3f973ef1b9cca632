// Stand-in for the modding library's stat API (R2API): stat hooks raised by CharacterBody.RecalculateStats.
using System;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static partial class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public partial class StatHookEventArgs
        {
            /// <summary>
            /// This stub holds only part of the fields; R2API's StatHookEventArgs has more, such as
            /// the per-level stat additions.
            /// </summary>
            public float baseHealthAdd;
            public float healthMultAdd;
            public float baseShieldAdd;
            public float shieldMultAdd;
            public float baseRegenAdd;
            public float regenMultAdd;
            public float baseMoveSpeedAdd;
            public float moveSpeedMultAdd;
            public float moveSpeedReductionMultAdd;
            public int moveSpeedRootCount;
            public float baseJumpPowerAdd;
            public float jumpPowerMultAdd;
            public int jumpCountAdd;
            public float baseDamageAdd;
            public float damageMultAdd;
            public float baseAttackSpeedAdd;
            public float attackSpeedMultAdd;
            public float attackSpeedReductionMultAdd;
            public float critAdd;
            public float critDamageMultAdd;
            public float armorAdd;
            public float armorMultAdd;
            public float cooldownMultAdd;
            public float cooldownReductionAdd;
            // Multiplies the body's barrier decay rate (1 = the game's rate).
            public float barrierDecayMult = 1f;
        }

        // Stand-in: raised by CharacterBody.RecalculateStats; a failing handler is logged and skipped.
        internal static StatHookEventArgs Raise(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            if (GetStatCoefficients == null) return args;
            foreach (StatHookEventHandler handler in GetStatCoefficients.GetInvocationList())
            {
                try
                {
                    handler(body, args);
                }
                catch (Exception e)
                {
                    Debug.LogError("RecalculateStatsAPI: " + e);
                }
            }
            return args;
        }
    }
}
