// Stand-in for the game's hook assembly (On.*): hooks on the game's runtime types (RoR2 namespace).
namespace On.RoR2
{
    public static partial class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public static event hook_TakeDamageProcess TakeDamageProcess;

        public delegate void orig_AddBarrier(global::RoR2.HealthComponent self, float value);
        public delegate void hook_AddBarrier(orig_AddBarrier orig, global::RoR2.HealthComponent self, float value);
        public static event hook_AddBarrier AddBarrier;

        /// <summary>
        /// Subscribing to these events patches nothing. The handlers run only when stubbed code
        /// calls a Call_ method, whereas the game's hook assembly detours the real method so that
        /// every call passes through them.
        /// </summary>
        internal static void Call_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamageProcess original)
            => HookChain.Build<orig_TakeDamageProcess, hook_TakeDamageProcess>(TakeDamageProcess, original, (hook, next) => (s, d) => hook(next, s, d))(self, damageInfo);

        internal static void Call_AddBarrier(global::RoR2.HealthComponent self, float value, orig_AddBarrier original)
            => HookChain.Build<orig_AddBarrier, hook_AddBarrier>(AddBarrier, original, (hook, next) => (s, v) => hook(next, s, v))(self, value);
    }

    public static partial class GenericSkill
    {
        public delegate void orig_RestockSteplike(global::RoR2.GenericSkill self);
        public delegate void hook_RestockSteplike(orig_RestockSteplike orig, global::RoR2.GenericSkill self);
        public static event hook_RestockSteplike RestockSteplike;

        internal static void Call_RestockSteplike(global::RoR2.GenericSkill self, orig_RestockSteplike original)
            => HookChain.Build<orig_RestockSteplike, hook_RestockSteplike>(RestockSteplike, original, (hook, next) => s => hook(next, s))(self);
    }

    public static partial class CharacterModel
    {
        public delegate void orig_UpdateMaterials(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateMaterials(orig_UpdateMaterials orig, global::RoR2.CharacterModel self);
        public static event hook_UpdateMaterials UpdateMaterials;

        internal static void Call_UpdateMaterials(global::RoR2.CharacterModel self, orig_UpdateMaterials original)
            => HookChain.Build<orig_UpdateMaterials, hook_UpdateMaterials>(UpdateMaterials, original, (hook, next) => s => hook(next, s))(self);
    }

    public static partial class CharacterMotor
    {
        public delegate bool orig_IsColliderValidForCollisions(global::RoR2.CharacterMotor self, global::UnityEngine.Collider collider);
        public delegate bool hook_IsColliderValidForCollisions(orig_IsColliderValidForCollisions orig, global::RoR2.CharacterMotor self, global::UnityEngine.Collider collider);
        public static event hook_IsColliderValidForCollisions IsColliderValidForCollisions;

        internal static bool Call_IsColliderValidForCollisions(global::RoR2.CharacterMotor self, global::UnityEngine.Collider collider, orig_IsColliderValidForCollisions original)
            => HookChain.Build<orig_IsColliderValidForCollisions, hook_IsColliderValidForCollisions>(IsColliderValidForCollisions, original, (hook, next) => (s, c) => hook(next, s, c))(self, collider);
    }

    public static partial class BulletAttack
    {
        public delegate bool orig_DefaultHitCallbackImplementation(global::RoR2.BulletAttack bulletAttack, ref global::RoR2.BulletAttack.BulletHit hitInfo);
        public delegate bool hook_DefaultHitCallbackImplementation(orig_DefaultHitCallbackImplementation orig, global::RoR2.BulletAttack bulletAttack, ref global::RoR2.BulletAttack.BulletHit hitInfo);
        public static event hook_DefaultHitCallbackImplementation DefaultHitCallbackImplementation;

        internal static bool Call_DefaultHitCallbackImplementation(global::RoR2.BulletAttack bulletAttack, ref global::RoR2.BulletAttack.BulletHit hitInfo, orig_DefaultHitCallbackImplementation original)
            => HookChain.Build<orig_DefaultHitCallbackImplementation, hook_DefaultHitCallbackImplementation>(DefaultHitCallbackImplementation, original,
                (hook, next) => (global::RoR2.BulletAttack a, ref global::RoR2.BulletAttack.BulletHit h) => hook(next, a, ref h))(bulletAttack, ref hitInfo);
    }
}

namespace On.EntityStates
{
    public static partial class BaseCharacterMain
    {
        public delegate void orig_UpdateAnimationParameters(global::EntityStates.BaseCharacterMain self);
        public delegate void hook_UpdateAnimationParameters(orig_UpdateAnimationParameters orig, global::EntityStates.BaseCharacterMain self);
        public static event hook_UpdateAnimationParameters UpdateAnimationParameters;

        internal static void Call_UpdateAnimationParameters(global::EntityStates.BaseCharacterMain self, orig_UpdateAnimationParameters original)
            => HookChain.Build<orig_UpdateAnimationParameters, hook_UpdateAnimationParameters>(UpdateAnimationParameters, original, (hook, next) => s => hook(next, s))(self);
    }
}
