// Stand-in for the game (RoR2): the character main states (moving, jumping, sprinting, activating skills), the spawn state and the projectile-firing skill state.
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates
{
    public partial class BaseCharacterMain : BaseState
    {
        public Animator modelAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
        }

        public override void Update()
        {
            base.Update();
            UpdateAnimationParameters();
        }

        public virtual void UpdateAnimationParameters()
        {
            On.EntityStates.BaseCharacterMain.Call_UpdateAnimationParameters(this, self => self.UpdateAnimationParametersOriginal());
        }

        void UpdateAnimationParametersOriginal()
        {
            if (!modelAnimator) return;
            CharacterBody body = characterBody;
            CharacterMotor motor = characterMotor;
            bool moving = motor && motor.moveDirection.sqrMagnitude > 1e-4f;
            modelAnimator.SetFloat(AnimationParameters.walkSpeed, body ? body.moveSpeed : 0f);
            modelAnimator.SetBool(AnimationParameters.isMoving, moving);
            modelAnimator.SetBool(AnimationParameters.isGrounded, motor && motor.isGrounded);
            modelAnimator.SetBool(AnimationParameters.isSprinting, body && body.isSprinting);
        }
    }

    // Moves by the input bank, jumps, sprints and activates the skills whose buttons are held.
    public partial class GenericCharacterMain : BaseCharacterMain
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            InputBankTest bank = inputBank;
            if (!bank) return;
            Vector3 move = Vector3.ProjectOnPlane(bank.moveVector, Vector3.up);
            if (move.sqrMagnitude > 1f) move.Normalize();
            CharacterMotor motor = characterMotor;
            if (motor) motor.moveDirection = move;
            if (characterDirection) characterDirection.moveVector = move;
            CharacterBody body = characterBody;
            if (body)
            {
                if (bank.sprint.justPressed && move.sqrMagnitude > 0.01f) body.isSprinting = true;
                if (move.sqrMagnitude <= 0.01f) body.isSprinting = false;
            }
            if (bank.jump.justPressed && motor && body && motor.jumpCount < body.maxJumpCount) motor.Jump();
            PerformSkillInputs(bank);
        }

        void PerformSkillInputs(InputBankTest bank)
        {
            SkillLocator locator = skillLocator;
            if (!locator) return;
            HandleSkill(locator.primary, bank.skill1);
            HandleSkill(locator.secondary, bank.skill2);
            HandleSkill(locator.utility, bank.skill3);
            HandleSkill(locator.special, bank.skill4);
        }

        static void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !button.down || !skill.skillDef) return;
            if (skill.mustKeyPress && !button.justPressed) return;
            skill.ExecuteIfReady();
        }
    }

    // A short spawn pause, then the main state.
    public partial class SpawnTeleporterState : BaseState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    // Fires one projectile at delayBeforeFiringProjectile (through ProjectileManager, after ModifyProjectileInfo) and ends at duration.
    public partial class GenericProjectileBaseState : BaseState
    {
        public GameObject effectPrefab;
        public GameObject projectilePrefab;
        public float damageCoefficient;
        public float force;
        public float minSpread;
        public float maxSpread;
        public float baseDuration = 2f;
        public float recoilAmplitude = 1f;
        public string attackSoundString;
        public float baseDelayBeforeFiringProjectile;
        public float bloom;
        public float stopwatch;
        public float duration;
        public float delayBeforeFiringProjectile;
        public bool firedProjectile;

        public override void OnEnter()
        {
            base.OnEnter();
            stopwatch = 0f;
            duration = baseDuration / attackSpeedStat;
            delayBeforeFiringProjectile = baseDelayBeforeFiringProjectile / attackSpeedStat;
            if (characterBody) characterBody.SetAimTimer(2f);
            Util.PlaySound(attackSoundString, gameObject);
            PlayAnimation(duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= delayBeforeFiringProjectile && !firedProjectile)
            {
                firedProjectile = true;
                FireProjectile();
                DoFireEffects();
            }
            if (stopwatch >= duration && isAuthority) outer.SetNextStateToMain();
        }

        /// <summary>
        /// FireProjectile here fires straight down the aim ray, DoFireEffects is empty, and
        /// minSpread, maxSpread, bloom, recoilAmplitude and effectPrefab are never read. The game's
        /// state uses them to spread the shot, add recoil and spread bloom, and play a muzzle flash
        /// from effectPrefab.
        /// </summary>
        public virtual void FireProjectile()
        {
            if (!isAuthority) return;
            Ray aimRay = ModifyProjectileAimRay(GetAimRay());
            var info = new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = aimRay.origin,
                rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                owner = gameObject,
                damage = damageStat * damageCoefficient,
                force = force,
                crit = RollCrit()
            };
            ModifyProjectileInfo(ref info);
            ProjectileManager.instance.FireProjectile(info);
        }

        public virtual Ray ModifyProjectileAimRay(Ray aimRay) => aimRay;

        public virtual void ModifyProjectileInfo(ref FireProjectileInfo fireProjectileInfo)
        {
        }

        public virtual void DoFireEffects()
        {
        }

        public virtual void PlayAnimation(float duration)
        {
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
