/*
 * The Aegis passive: bodies carrying AegisPassive gain 25% more barrier from every source, and
 * their barrier decays 25% slower. Init installs the two global hooks once; both leave other
 * bodies unchanged.
 */
using R2API;
using RoR2;
using SpartanMod.Survivors.Spartan.Components;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanAegis
    {
        public const float BarrierGainMultiplier = 1.25f;
        public const float BarrierDecayMultiplier = 0.75f;

        private static bool initialized;

        public static void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            On.RoR2.HealthComponent.AddBarrier += AddBarrier;
            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;
        }

        private static void AddBarrier(On.RoR2.HealthComponent.orig_AddBarrier orig, HealthComponent self, float value)
        {
            if (value > 0f && HasAegis(self.body))
            {
                value *= BarrierGainMultiplier;
            }
            orig(self, value);
        }

        private static void GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (HasAegis(sender))
            {
                args.barrierDecayMult *= BarrierDecayMultiplier;
            }
        }

        private static bool HasAegis(CharacterBody body) => body && body.GetComponent<AegisPassive>();
    }
}
