// Stand-in for the game (RoR2): blast attacks, bullet attacks (hits resolved through the hookable default callback) and target searches.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public partial class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public enum LoSType
        {
            None,
            NearestHit
        }

        public partial struct Result
        {
            public int hitCount;
            public HurtBox[] hitPoints;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public LoSType losType;
        public bool canRejectForce = true;

        // Every living body in the radius is hit once (nearest hurtbox), except the attacker when filtered and its own team.
        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, (HurtBox hurtBox, Vector3 point, float distance)>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                if (!health || !health.alive) continue;
                bool self = attacker && health.gameObject == attacker;
                if (self && attackerFiltering == AttackerFiltering.NeverHitSelf) continue;
                if (!self || attackerFiltering != AttackerFiltering.AlwaysHitSelf)
                {
                    TeamIndex victimTeam = hurtBox.teamIndex;
                    if (teamIndex != TeamIndex.None && victimTeam == teamIndex && attackerFiltering != AttackerFiltering.AlwaysHit) continue;
                }
                Vector3 point = collider.ClosestPoint(position);
                float distance = Vector3.Distance(point, position);
                if (losType == LoSType.NearestHit && distance > 0.01f
                    && Physics.Linecast(position + Vector3.up * 0.5f, point, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    && Physics.Linecast(position, point, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    continue;
                if (!nearest.TryGetValue(health, out var best) || distance < best.distance)
                    nearest[health] = (hurtBox, point, distance);
            }
            var hit = new List<HurtBox>();
            foreach (var pair in nearest)
            {
                HealthComponent health = pair.Key;
                (HurtBox hurtBox, Vector3 point, float distance) = pair.Value;
                float falloff = 1f;
                if (falloffModel == FalloffModel.Linear) falloff = 1f - Mathf.Clamp01(distance / Mathf.Max(0.001f, radius));
                else if (falloffModel == FalloffModel.SweetSpot) falloff = 1f - (distance > radius / 2f ? 0.75f : 0f);
                Vector3 away = hurtBox.transform.position - position;
                Vector3 force = (away.sqrMagnitude > 1e-6f ? away.normalized : Vector3.up) * baseForce * falloff + bonusForce;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    force = force,
                    position = point,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    canRejectForce = canRejectForce
                };
                health.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
                hit.Add(hurtBox);
            }
            return new Result { hitCount = hit.Count, hitPoints = hit.ToArray() };
        }
    }

    public partial class BulletAttack
    {
        public enum FalloffModel
        {
            None,
            DefaultBullet,
            Buckshot
        }

        public partial class BulletHit
        {
            public Vector3 direction;
            public Vector3 point;
            public Vector3 surfaceNormal;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
            public HurtBox.DamageModifier damageModifier;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float maxDistance = 200f;
        public float radius;
        public uint bulletCount = 1;
        public float damage = 1f;
        public float force;
        public float procCoefficient = 1f;
        public bool isCrit;
        public ProcChainMask procChainMask;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask hitMask = (LayerMask)(LayerIndex.entityPrecise.mask | LayerIndex.world.mask);
        public LayerMask stopperMask = LayerIndex.world.mask;
        public float minSpread;
        public float maxSpread;
        public HitCallback hitCallback = DefaultHitCallbackImplementation;

        // Stand-in: the hits resolved by the last Fire (hurtbox or world), for tests.
        public readonly List<BulletHit> resolvedHits = new List<BulletHit>();

        // One ray per bullet from origin along aimVector; the first hurtbox (not the owner's, not its team's) or world surface is the hit.
        public void Fire()
        {
            resolvedHits.Clear();
            Vector3 direction = aimVector.sqrMagnitude > 1e-8f ? aimVector.normalized : Vector3.forward;
            TeamIndex ownerTeam = TeamComponent.GetObjectTeam(owner);
            // Every bullet travels exactly along aimVector: minSpread and maxSpread are ignored.
            // In the game each bullet is deflected by a random spread between those two bounds, so
            // with bulletCount above one this stub fires the same ray again and hits the same
            // target each time.
            for (uint i = 0; i < bulletCount; i++)
            {
                RaycastHit[] hits = radius > 0f
                    ? Physics.SphereCastAll(origin, radius, direction, maxDistance, hitMask | stopperMask, QueryTriggerInteraction.Collide)
                    : Physics.RaycastAll(origin, direction, maxDistance, hitMask | stopperMask, QueryTriggerInteraction.Collide);
                foreach (RaycastHit hit in hits.OrderBy(h => h.distance))
                {
                    HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                    if (hurtBox)
                    {
                        HealthComponent health = hurtBox.healthComponent;
                        if (!health || (owner && health.gameObject == owner)) continue;
                        if (ownerTeam != TeamIndex.None && hurtBox.teamIndex == ownerTeam) continue;
                    }
                    else if (hit.collider.isTrigger || (stopperMask & (1 << hit.collider.gameObject.layer)) == 0)
                    {
                        continue;
                    }
                    var bulletHit = new BulletHit
                    {
                        direction = direction,
                        point = hit.distance > 0f ? hit.point : origin,
                        surfaceNormal = hit.normal,
                        distance = hit.distance,
                        collider = hit.collider,
                        hitHurtBox = hurtBox,
                        entityObject = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : hit.collider.gameObject,
                        damageModifier = hurtBox ? hurtBox.damageModifier : HurtBox.DamageModifier.Normal
                    };
                    resolvedHits.Add(bulletHit);
                    (hitCallback ?? DefaultHitCallbackImplementation)(this, ref bulletHit);
                    break;
                }
            }
        }

        public static bool DefaultHitCallbackImplementation(BulletAttack bulletAttack, ref BulletHit hitInfo)
        {
            return On.RoR2.BulletAttack.Call_DefaultHitCallbackImplementation(bulletAttack, ref hitInfo, DefaultHitCallbackOriginal);
        }

        static bool DefaultHitCallbackOriginal(BulletAttack bulletAttack, ref BulletHit hitInfo)
        {
            HurtBox hurtBox = hitInfo.hitHurtBox;
            HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
            if (!health) return false;
            float falloff = 1f;
            // Only DefaultBullet reduces damage by distance: full damage up to 25 units, falling
            // to half at 60 units and beyond. Buckshot gets no falloff at all in this stub and is
            // treated like None. In the game, Buckshot has its own distance falloff that lowers
            // damage further and closer in than DefaultBullet.
            if (bulletAttack.falloffModel == FalloffModel.DefaultBullet)
                falloff = 0.5f + Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, hitInfo.distance)) * 0.5f;
            var damageInfo = new DamageInfo
            {
                attacker = bulletAttack.owner,
                inflictor = bulletAttack.weapon ? bulletAttack.weapon : bulletAttack.owner,
                damage = bulletAttack.damage * falloff,
                crit = bulletAttack.isCrit,
                force = hitInfo.direction * bulletAttack.force * falloff,
                position = hitInfo.point,
                procChainMask = bulletAttack.procChainMask,
                procCoefficient = bulletAttack.procCoefficient,
                damageType = bulletAttack.damageType,
                damageColorIndex = bulletAttack.damageColorIndex
            };
            health.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
            return true;
        }
    }

    public partial class BullseyeSearch
    {
        public enum SortMode
        {
            None,
            Distance,
            Angle,
            DistanceAndAngle
        }

        public CharacterBody viewer;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float minDistanceFilter;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float minAngleFilter;
        public float maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public bool filterByDistinctEntity;
        public SortMode sortMode = SortMode.Distance;
        readonly List<(HurtBox hurtBox, float distance, float angle)> candidates = new List<(HurtBox, float, float)>();

        public void RefreshCandidates()
        {
            candidates.Clear();
            var seen = new Dictionary<HealthComponent, int>();
            foreach (HurtBox hurtBox in HurtBox.readOnlyInstancesList)
            {
                if (!hurtBox || !hurtBox.isActiveAndEnabled) continue;
                HealthComponent health = hurtBox.healthComponent;
                if (!health || !health.alive) continue;
                if (viewer && health.body == viewer) continue;
                if (!teamMaskFilter.HasTeam(hurtBox.teamIndex)) continue;
                Vector3 to = hurtBox.transform.position - searchOrigin;
                float distance = to.magnitude;
                if (distance < minDistanceFilter || distance > maxDistanceFilter) continue;
                float angle = searchDirection.sqrMagnitude > 1e-8f && distance > 1e-4f ? Vector3.Angle(searchDirection, to) : 0f;
                if (angle < minAngleFilter || angle > maxAngleFilter) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, hurtBox.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                if (filterByDistinctEntity)
                {
                    if (seen.TryGetValue(health, out int index))
                    {
                        if (distance < candidates[index].distance) candidates[index] = (hurtBox, distance, angle);
                        continue;
                    }
                    seen[health] = candidates.Count;
                }
                candidates.Add((hurtBox, distance, angle));
            }
            if (sortMode == SortMode.Distance) candidates.Sort((a, b) => a.distance.CompareTo(b.distance));
            else if (sortMode == SortMode.Angle) candidates.Sort((a, b) => a.angle.CompareTo(b.angle));
            else if (sortMode == SortMode.DistanceAndAngle) candidates.Sort((a, b) => (a.distance * a.angle).CompareTo(b.distance * b.angle));
        }

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.hurtBox).ToList();
    }
}
