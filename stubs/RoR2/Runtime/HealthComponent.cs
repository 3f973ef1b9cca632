// Stand-in for the game (RoR2): health, shield, barrier, regen, damage (through the hookable TakeDamageProcess) and death.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class HealthComponent : MonoBehaviour
    {
        public float health;
        public float shield;
        public float barrier;
        public bool godMode;
        bool initialized;
        bool dead;
        float lastHitTime = float.NegativeInfinity;
        float lastHealTime = float.NegativeInfinity;
        CharacterBody _body;

        // Stand-in: the last damage this component resolved.
        public DamageReport lastDamageReport;
        public GameObject lastHitAttacker { get; private set; }

        public CharacterBody body
        {
            get
            {
                if (!_body) _body = GetComponent<CharacterBody>();
                return _body;
            }
        }

        public float fullHealth => body ? body.maxHealth : 100f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullBarrier => body ? body.maxBarrier : fullHealth;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;
        public bool alive => !dead && health > 0f;
        public float timeSinceLastHit => Time.fixedTime - lastHitTime;
        public float timeSinceLastHeal => Time.fixedTime - lastHealTime;

        // Called by CharacterBody.RecalculateStats; oldMaxHealth < 0 on the first calculation.
        internal void OnStatsRecalculated(float oldMaxHealth)
        {
            if (!initialized || oldMaxHealth < 0f)
            {
                if (!initialized)
                {
                    health = fullHealth;
                    shield = fullShield;
                    initialized = true;
                }
                return;
            }
            if (dead) return;
            float gained = fullHealth - oldMaxHealth;
            if (gained > 0f) health += gained;
            health = Mathf.Min(health, fullHealth);
            shield = Mathf.Min(shield, fullShield);
            barrier = Mathf.Min(barrier, fullBarrier);
        }

        protected virtual void Start()
        {
            if (!initialized)
            {
                health = fullHealth;
                shield = fullShield;
                initialized = true;
            }
        }

        protected virtual void FixedUpdate()
        {
            if (!alive) return;
            float dt = Time.fixedDeltaTime;
            if (barrier > 0f)
                barrier = Mathf.Max(0f, barrier - (body ? body.barrierDecayRate : fullBarrier / 30f) * dt);
            float regen = body ? body.regen : 0f;
            if (regen > 0f && health < fullHealth)
                health = Mathf.Min(fullHealth, health + regen * dt);
            else if (regen < 0f)
                health = Mathf.Max(1f, health + regen * dt);
            if (shield < fullShield && timeSinceLastHit >= 7f)
                shield = Mathf.Min(fullShield, shield + fullShield * 0.5f * dt);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            if (nonRegen) lastHealTime = Time.fixedTime;
            return health - before;
        }

        public void AddBarrier(float value)
        {
            On.RoR2.HealthComponent.Call_AddBarrier(this, value, (self, amount) => self.AddBarrierOriginal(amount));
        }

        void AddBarrierOriginal(float value)
        {
            if (!alive) return;
            barrier = Mathf.Max(0f, Mathf.Min(barrier + value, fullBarrier));
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            // No network check here. The game's TakeDamage returns at once with a warning when it
            // is called off the server, while this stub applies damage wherever it is called.
            if (damageInfo == null || !alive || godMode) return;
            TakeDamageProcess(damageInfo);
        }

        public void TakeDamageProcess(DamageInfo damageInfo)
        {
            On.RoR2.HealthComponent.Call_TakeDamageProcess(this, damageInfo, (self, info) => self.TakeDamageProcessOriginal(info));
        }

        /// <summary>
        /// Only crit, armor, barrier, shield, non-lethal, force and stun are handled. The game's
        /// damage process also applies item and buff effects, such as blocking a hit, and none of
        /// these run in this stub.
        /// </summary>
        void TakeDamageProcessOriginal(DamageInfo damageInfo)
        {
            if (!alive || damageInfo.rejected) return;
            float amount = damageInfo.damage;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (damageInfo.crit) amount *= attackerBody ? attackerBody.critMultiplier : 2f;
            DamageType type = damageInfo.damageType.damageType;
            if ((type & DamageType.BypassArmor) == 0 && body)
            {
                float armor = body.armor;
                amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            amount = Mathf.Max(0f, amount);
            float remaining = amount;
            float fromBarrier = Mathf.Min(barrier, remaining);
            barrier -= fromBarrier;
            remaining -= fromBarrier;
            float fromShield = Mathf.Min(shield, remaining);
            shield -= fromShield;
            remaining -= fromShield;
            health -= remaining;
            if ((type & DamageType.NonLethal) != 0 && health < 1f) health = Mathf.Min(1f, health + remaining);
            if (amount > 0f) lastHitTime = Time.fixedTime;
            lastHitAttacker = damageInfo.attacker;

            if (damageInfo.force != Vector3.zero)
            {
                CharacterMotor motor = GetComponent<CharacterMotor>();
                Rigidbody rigidbody = GetComponent<Rigidbody>();
                if (motor) motor.ApplyForce(damageInfo.force);
                else if (rigidbody && !rigidbody.isKinematic) rigidbody.velocity += damageInfo.force / Mathf.Max(1f, rigidbody.mass);
            }
            if ((type & DamageType.Stun1s) != 0 && health > 0f)
            {
                SetStateOnHurt stun = GetComponent<SetStateOnHurt>();
                if (stun) stun.SetStun(1f);
            }

            bool killed = health <= 0f;
            var report = new DamageReport
            {
                damageInfo = damageInfo,
                victim = this,
                victimBody = body,
                attackerBody = attackerBody,
                damageDealt = amount,
                killed = killed
            };
            lastDamageReport = report;
            GlobalEventManager.instance.OnDamageDealt(report);
            if (killed) Die(report);
        }

        // Stand-in: kills the body at once (death event, then the body object is destroyed at the end of the frame).
        public void Suicide(GameObject killerOverride = null)
        {
            if (!alive) return;
            health = 0f;
            Die(new DamageReport { damageInfo = new DamageInfo { attacker = killerOverride }, victim = this, victimBody = body, killed = true });
        }

        void Die(DamageReport report)
        {
            if (dead) return;
            dead = true;
            health = 0f;
            shield = 0f;
            barrier = 0f;
            GlobalEventManager.instance.OnCharacterDeath(report);
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            else Destroy(gameObject);
        }
    }
}
