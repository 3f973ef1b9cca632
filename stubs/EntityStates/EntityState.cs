// Stand-in for the game (RoR2): the base entity states (EntityState, BaseState, BaseSkillState) and small stock states.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public partial class EntityState
    {
        public EntityStateMachine outer;

        public float fixedAge { get; set; }
        public float age { get; set; }

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        // The stand-in runs a single authoritative peer.
        public bool isAuthority => true;

        T Find<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        /// <summary>
        /// Each of these properties looks the component up on the machine's object on every access,
        /// whereas the game reads them from the machine's cached common components.
        /// </summary>
        public CharacterBody characterBody => Find<CharacterBody>();
        public CharacterMotor characterMotor => Find<CharacterMotor>();
        public CharacterDirection characterDirection => Find<CharacterDirection>();
        public HealthComponent healthComponent => Find<HealthComponent>();
        public InputBankTest inputBank => Find<InputBankTest>();
        public SkillLocator skillLocator => Find<SkillLocator>();
        public TeamComponent teamComponent => Find<TeamComponent>();
        public ModelLocator modelLocator => Find<ModelLocator>();
        public CameraTargetParams cameraTargetParams => Find<CameraTargetParams>();
        public Rigidbody rigidbody => Find<Rigidbody>();

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        public T GetComponent<T>() where T : Component => Find<T>();

        public static void Destroy(Object obj) => Object.Destroy(obj);

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        // Animation playback does nothing in the stand-in.
        public void PlayAnimation(string layerName, string animationStateName)
        {
        }

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
        }

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
        }
    }

    public partial class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;
        public float critStat;
        public float moveSpeedStat;

        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (!body) return;
            attackSpeedStat = body.attackSpeed;
            damageStat = body.damage;
            critStat = body.crit;
            moveSpeedStat = body.moveSpeed;
        }

        public Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            if (bank) return new Ray(bank.aimOrigin, bank.aimDirection);
            return new Ray(transform.position, transform.forward);
        }

        public bool RollCrit() => characterBody && Util.CheckRoll(critStat);

        public TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        public bool HasBuff(BuffDef buffDef) => characterBody && characterBody.HasBuff(buffDef);

        public void StartAimMode(float duration = 2f, bool snap = false)
        {
            StartAimMode(GetAimRay(), duration, snap);
        }

        /// <summary>
        /// In this stub, snap is ignored and the facing is always set at once. The game snaps only
        /// when asked and otherwise turns the character toward the aim direction.
        /// </summary>
        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            if (characterDirection) characterDirection.forward = aimRay.direction;
            if (characterBody) characterBody.SetAimTimer(duration);
        }
    }

    public partial class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    public partial class Idle : EntityState
    {
    }

    // Stunned: no input, then back to the main state.
    public partial class StunState : BaseState
    {
        public float stunDuration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Stun;
    }
}

namespace EntityStates.Huntress
{
    public partial class ArrowRain : BaseState
    {
        public static GameObject areaIndicatorPrefab;
    }
}
