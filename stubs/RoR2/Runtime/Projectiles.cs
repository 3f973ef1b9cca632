// Stand-in for the game (RoR2): projectiles — firing, flight, impact damage, sticking, ghosts.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Projectile
{
    public partial struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public bool useSpeedOverride;
        public float _speedOverride;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DamageTypeCombo? damageTypeOverride;

        public float speedOverride
        {
            get => _speedOverride;
            set
            {
                useSpeedOverride = true;
                _speedOverride = value;
            }
        }
    }

    public partial struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    // Fires projectiles: instantiates the prefab and fills owner, team, damage, crit, force, damage type and speed.
    public partial class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// The prefab is only instantiated locally and the target field is never read. The game
        /// also spawns the projectile over the network and hands the target to the projectile's
        /// target component.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            if (!fireProjectileInfo.projectilePrefab) return;
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position,
                fireProjectileInfo.rotation.x == 0f && fireProjectileInfo.rotation.y == 0f && fireProjectileInfo.rotation.z == 0f && fireProjectileInfo.rotation.w == 0f
                    ? Quaternion.identity : fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = fireProjectileInfo.owner;
                controller.procChainMask = fireProjectileInfo.procChainMask;
            }
            TeamFilter team = projectile.GetComponent<TeamFilter>();
            if (team) team.teamIndex = TeamComponent.GetObjectTeam(fireProjectileInfo.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = fireProjectileInfo.damage;
                damage.force = fireProjectileInfo.force;
                damage.crit = fireProjectileInfo.crit;
                damage.damageColorIndex = fireProjectileInfo.damageColorIndex;
                if (fireProjectileInfo.damageTypeOverride.HasValue) damage.damageType = fireProjectileInfo.damageTypeOverride.Value;
            }
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && fireProjectileInfo.useSpeedOverride) simple.desiredForwardSpeed = fireProjectileInfo.speedOverride;
            if (simple) simple.Launch();
            // Stand-in: remember the last projectile fired, for tests.
            lastFired = projectile;
        }

        public GameObject lastFired;
    }

    public partial class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public GameObject owner;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public ProjectileGhostController ghost;
        Vector3 lastPosition;
        bool tracking;

        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        protected virtual void OnEnable()
        {
            InstanceTracker.Add(this);
            lastPosition = transform.position;
            tracking = true;
        }

        protected virtual void OnDisable()
        {
            InstanceTracker.Remove(this);
        }

        protected virtual void Start()
        {
            if (ghostPrefab && !ghost)
            {
                GameObject ghostObject = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghostObject.SetActive(true);
                ghost = ghostObject.GetComponent<ProjectileGhostController>();
                if (!ghost) ghost = ghostObject.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
        }

        protected virtual void OnDestroy()
        {
            if (ghost) Destroy(ghost.gameObject);
        }

        // Impact detection: the path since the last step is swept against hurtboxes and world geometry.
        protected virtual void FixedUpdate()
        {
            Vector3 current = transform.position;
            if (!tracking)
            {
                lastPosition = current;
                tracking = true;
            }
            Vector3 previous = lastPosition;
            lastPosition = current;
            ProjectileStickOnImpact stick = GetComponent<ProjectileStickOnImpact>();
            if (stick && stick.stuck) return;
            // A rigidbody that detects no collisions has no impacts either.
            Rigidbody body = GetComponent<Rigidbody>();
            if (body && !body.detectCollisions) return;
            Vector3 path = current - previous;
            float distance = path.magnitude;
            float radius = ImpactRadius();
            Vector3 direction = distance > 1e-5f ? path / distance : transform.forward;
            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            RaycastHit[] hits = Physics.SphereCastAll(previous, radius, direction, distance, mask, QueryTriggerInteraction.Collide);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            TeamIndex team = teamFilter ? teamFilter.teamIndex : TeamIndex.None;
            foreach (RaycastHit hit in hits)
            {
                Collider collider = hit.collider;
                if (!collider || collider.transform.IsChildOf(transform)) continue;
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                if (hurtBox)
                {
                    HealthComponent health = hurtBox.healthComponent;
                    if (!health || !health.alive || (owner && health.gameObject == owner)) continue;
                    if (team != TeamIndex.None && hurtBox.teamIndex == team) continue;
                }
                else if (collider.isTrigger || collider.gameObject.layer != LayerIndex.world.intVal)
                {
                    continue;
                }
                Vector3 point = hit.distance > 0f ? hit.point : collider.ClosestPoint(previous);
                var impact = new ProjectileImpactInfo { collider = collider, estimatedPointOfImpact = point, estimatedImpactNormal = hit.normal };
                foreach (IProjectileImpactBehavior behavior in GetComponents<IProjectileImpactBehavior>())
                    behavior.OnProjectileImpact(impact);
                return;
            }
        }

        float ImpactRadius()
        {
            SphereCollider sphere = GetComponent<SphereCollider>();
            if (sphere) return Mathf.Max(0.05f, sphere.radius * Mathf.Abs(transform.lossyScale.x));
            CapsuleCollider capsule = GetComponent<CapsuleCollider>();
            if (capsule) return Mathf.Max(0.05f, capsule.radius * Mathf.Abs(transform.lossyScale.x));
            return 0.25f;
        }
    }

    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    // Flies forward at desiredForwardSpeed (through its Rigidbody when it has a non-kinematic one) until lifetime runs out.
    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 10f;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        public float stopwatch;
        bool launched;

        public void Launch()
        {
            launched = true;
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody && !rigidbody.isKinematic) rigidbody.velocity = transform.forward * desiredForwardSpeed;
        }

        protected virtual void Start()
        {
            if (!launched) Launch();
        }

        protected virtual void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= lifetime)
            {
                Destroy(gameObject);
                return;
            }
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody && !rigidbody.isKinematic)
            {
                if (updateAfterFiring) rigidbody.velocity = transform.forward * desiredForwardSpeed;
            }
            else
            {
                transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            }
        }
    }

    // Deals the projectile's damage to the first enemy hurtbox it touches (once); may be destroyed on impact.
    public partial class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool destroyWhenNotAlive = true;
        public bool destroyOnWorld;
        public GameObject impactEffect;
        bool alreadyReached;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (alreadyReached) return;
            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            if (hurtBox && hurtBox.healthComponent)
            {
                alreadyReached = true;
                ProjectileController controller = GetComponent<ProjectileController>();
                ProjectileDamage damage = GetComponent<ProjectileDamage>();
                HealthComponent health = hurtBox.healthComponent;
                var damageInfo = new DamageInfo
                {
                    attacker = controller ? controller.owner : null,
                    inflictor = gameObject,
                    damage = damage ? damage.damage : 0f,
                    crit = damage && damage.crit,
                    force = transform.forward * (damage ? damage.force : 0f),
                    position = impactInfo.estimatedPointOfImpact,
                    procChainMask = controller ? controller.procChainMask : default,
                    procCoefficient = controller ? controller.procCoefficient : 1f,
                    damageType = damage ? damage.damageType : default,
                    damageColorIndex = damage ? damage.damageColorIndex : DamageColorIndex.Default
                };
                health.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
                if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = impactInfo.estimatedPointOfImpact }, true);
                if (destroyWhenNotAlive) Destroy(gameObject);
            }
            else if (destroyOnWorld)
            {
                alreadyReached = true;
                if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = impactInfo.estimatedPointOfImpact }, true);
                Destroy(gameObject);
            }
        }
    }

    // Sticks to what it hits (a body's hurtbox or world geometry) and follows it; comes loose when that object is gone.
    public partial class ProjectileStickOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool ignoreCharacters;
        public bool ignoreWorld;
        Transform stuckTransform;
        Vector3 localPosition;
        Quaternion localRotation;

        public bool stuck { get; private set; }
        public CharacterBody stuckBody { get; private set; }
        public GameObject victim { get; private set; }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (stuck || !impactInfo.collider) return;
            HurtBox hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            if (hurtBox ? ignoreCharacters : ignoreWorld) return;
            stuck = true;
            stuckTransform = impactInfo.collider.transform;
            victim = impactInfo.collider.gameObject;
            stuckBody = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
            transform.position = impactInfo.estimatedPointOfImpact;
            localPosition = stuckTransform.InverseTransformPoint(transform.position);
            localRotation = Quaternion.Inverse(stuckTransform.rotation) * transform.rotation;
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody && !rigidbody.isKinematic) rigidbody.velocity = Vector3.zero;
        }

        public void Detach()
        {
            stuck = false;
            stuckTransform = null;
            stuckBody = null;
            victim = null;
        }

        protected virtual void FixedUpdate()
        {
            if (!stuck) return;
            if (!stuckTransform || !stuckTransform.gameObject.activeInHierarchy)
            {
                Detach();
                return;
            }
            transform.position = stuckTransform.TransformPoint(localPosition);
            transform.rotation = stuckTransform.rotation * localRotation;
        }
    }

    // The visual that follows a projectile; removed when the projectile is gone.
    public partial class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        protected virtual void LateUpdate()
        {
            if (!authorityTransform)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }
}
