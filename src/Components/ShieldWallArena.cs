/*
 * Builds a temporary, server-spawned ring of 24 hull-only box colliders with three combined
 * cosmetic meshes, and uses it to stop enemy attacks that cross the ring into the owner's team.
 * Init must run before Spawn. Init builds a hidden network prefab, its materials and meshes, and
 * hooks character collision, damage processing and bullet hits; Shutdown removes those hooks.
 * While alive, each arena sits in a static set that the static hooks walk. A hit is blocked when
 * the victim is on the arena's team, the attacker's team is hostile to it, the target point is
 * inside the ring, the source is outside, and the line between them passes through a wall box.
 * FixedUpdate keeps same-team colliders from touching the walls, destroys enemy projectiles that
 * cross inward (server only), and removes the arena once Lifetime is reached.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// A temporary drum-shaped formation shield. Its invisible collision mesh is
    /// always a complete upright cylinder; the visible bronze face, gold rim, and
    /// lambdas are separate cosmetic layers.
    /// </summary>
    public class ShieldWallArena : MonoBehaviour
    {
        /// <summary>
        /// Horizontal distance from the centre to each panel centre; IsInside compares squared
        /// distances against 144.
        /// </summary>
        public const float Radius = 12f;
        public const float Lifetime = 8f;

        /// <summary>
        /// 24 panels around the ring, so each flat segment spans 15 degrees.
        /// </summary>
        private const int SegmentCount = 24;
        /// <summary>
        /// SamplePanelGround never reports ground more than 4 m below the arena centre, which
        /// bounds how far a panel can reach down a slope.
        /// </summary>
        private const float MaximumDownwardCoverage = 4f;
        /// <summary>
        /// Kept under an inactive holder so the template itself never runs Awake, Start or
        /// FixedUpdate.
        /// </summary>
        private static GameObject prefab;
        private static Material wallMaterial;
        private static Material rimMaterial;
        private static Material markingMaterial;
        private static Mesh faceMesh;
        private static Mesh rimMesh;
        private static Mesh barMesh;
        private static bool initialized;
        /// <summary>
        /// Shared by the static hooks. Start adds an instance and OnDestroy removes it, so only
        /// arenas with built walls are ever checked.
        /// </summary>
        private static readonly HashSet<ShieldWallArena> activeArenas = new HashSet<ShieldWallArena>();

        /// <summary>
        /// Per-instance combined meshes, owned here and destroyed in OnDestroy. The static face,
        /// rim and bar meshes are shared between arenas and are not destroyed.
        /// </summary>
        private readonly List<Mesh> combinedMeshes = new List<Mesh>();
        private readonly List<Collider> walls = new List<Collider>();
        /// <summary>
        /// Maps each collider set to ignore the walls to its body. This lets RefreshAllyCollisions
        /// turn collisions back on once the collider or body is gone, or the body has changed team.
        /// </summary>
        private readonly Dictionary<Collider, CharacterBody> ignoredAllies = new Dictionary<Collider, CharacterBody>();
        /// <summary>
        /// Last observed position of each enemy projectile. The segment from it to the current
        /// position is what gets tested against the walls.
        /// </summary>
        private readonly Dictionary<ProjectileController, Vector3> previousProjectiles = new Dictionary<ProjectileController, Vector3>();
        private TeamFilter team;
        private float age;
        /// <summary>
        /// Diagnostic counters and a flag, used only for the log lines.
        /// </summary>
        private int damageChecks;
        private int blockedDamage;
        private int absorbedProjectiles;
        private bool loggedFirstAttack;

        public static void Init()
        {
            // Idempotent: a second call does nothing until Shutdown clears the flag.
            if (initialized) return;

            GameObject holder = new GameObject("SpartanArenaPrefabHolder");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            // Instantiate without a parent gives a root copy, so spawned arenas are active even
            // though the template sits under an inactive holder.
            prefab = new GameObject("SpartanShieldWallArena");
            prefab.transform.SetParent(holder.transform, false);
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<TeamFilter>();
            // The kinematic rigidbody turns the child box colliders into one compound body.
            // Because of this, attachedRigidbody on any wall resolves to this root, which is how
            // FilterCollision finds the arena.
            Rigidbody motionAnchor = prefab.AddComponent<Rigidbody>();
            motionAnchor.isKinematic = true;
            motionAnchor.useGravity = false;
            prefab.AddComponent<ShieldWallArena>();

            wallMaterial = CreateTransparentShieldMaterial(new Color(0.48f, 0.27f, 0.10f, 0.40f));
            rimMaterial = CreateTransparentShieldMaterial(new Color(0.85f, 0.63f, 0.24f, 0.60f));
            markingMaterial = CreateTransparentShieldMaterial(new Color(0.42f, 0.025f, 0.015f, 0.65f));
            faceMesh = BuildShieldMesh(false);
            rimMesh = BuildShieldMesh(true);

            // A temporary cube primitive supplies Unity's built-in cube mesh for the lambda bars.
            // The mesh is a shared built-in asset, so destroying the temporary object leaves it
            // usable.
            GameObject cubeShape = GameObject.CreatePrimitive(PrimitiveType.Cube);
            barMesh = cubeShape.GetComponent<MeshFilter>().sharedMesh;
            UnityEngine.Object.DestroyImmediate(cubeShape);

            // Registered so NetworkServer.Spawn can replicate instances to clients. The three
            // hooks then route collision, damage and bullet hits through this class.
            PrefabAPI.RegisterNetworkPrefab(prefab);
            On.RoR2.CharacterMotor.IsColliderValidForCollisions += FilterCollision;
            On.RoR2.HealthComponent.TakeDamageProcess += FilterIncomingDamage;
            On.RoR2.BulletAttack.DefaultHitCallbackImplementation += FilterIncomingBullet;
            initialized = true;
        }

        private static Material CreateTransparentShieldMaterial(Color tint)
        {
            // Falls back to the Standard shader when the game shader is not found. Each branch
            // below then configures whichever property set the chosen shader exposes.
            Shader shader = Shader.Find("Hopoo Games/FX/Cloud Remap");
            if (!shader) shader = Shader.Find("Standard");
            Material material = new Material(shader);
            material.SetOverrideTag("RenderType", "Transparent");
            material.renderQueue = (int)RenderQueue.Transparent;
            material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            // Depth writes are off, so overlapping translucent layers (face, rim, marks) do not
            // hide one another by depth.
            if (material.HasProperty("_ZWrite")) material.SetInt("_ZWrite", 0);
            material.SetTexture("_MainTex", Texture2D.whiteTexture);
            if (material.HasProperty("_TintColor"))
            {
                material.SetColor("_TintColor", tint);
                // Cloud Remap normally composites through a render texture. With
                // remap disabled, its alpha-blend render states still work in
                // object space while showing the actual _TintColor directly.
                material.EnableKeyword("DISABLEREMAP");
                material.SetFloat("_AlphaBoost", 1f);
                material.SetFloat("_AlphaBias", 0f);
                material.SetFloat("_Boost", 1f);
                material.SetFloat("_InvFade", 0f);
                material.SetInt("_Cull", (int)CullMode.Back);
                material.SetInt("_ZTest", (int)CompareFunction.LessEqual);
            }
            else
            {
                material.SetColor("_Color", tint);
                // Mode 2 is the Standard shader's Fade mode. Together with the keywords below, it
                // gives plain alpha blending of the tint.
                material.SetFloat("_Mode", 2f);
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            }
            return material;
        }

        public static void Shutdown()
        {
            // Only removes the hooks; the prefab, materials and meshes stay allocated.
            if (!initialized) return;
            On.RoR2.CharacterMotor.IsColliderValidForCollisions -= FilterCollision;
            On.RoR2.HealthComponent.TakeDamageProcess -= FilterIncomingDamage;
            On.RoR2.BulletAttack.DefaultHitCallbackImplementation -= FilterIncomingBullet;
            initialized = false;
        }

        private static bool FilterCollision(On.RoR2.CharacterMotor.orig_IsColliderValidForCollisions orig, CharacterMotor motor, Collider collider)
        {
            // Wall colliders report the arena root as their attachedRigidbody. A motor on the
            // arena's own team is told the wall is not a valid collider, so teammates walk through
            // it while every other case defers to the original check.
            if (collider && collider.attachedRigidbody)
            {
                ShieldWallArena arena = collider.attachedRigidbody.GetComponent<ShieldWallArena>();
                if (arena && arena.team && motor.body && motor.body.teamComponent
                    && motor.body.teamComponent.teamIndex == arena.team.teamIndex)
                {
                    return false;
                }
            }
            return orig(motor, collider);
        }

        public static void Spawn(Vector3 position, TeamIndex ownerTeam)
        {
            // Only the server spawns, and only after Init has built the prefab.
            if (!NetworkServer.active || !prefab) return;
            // Snaps the centre down to the first world surface below a point 0.25 m above the
            // request. If nothing is hit, the requested position is used as is. The identity
            // rotation makes arena-local axes match world axes.
            if (Physics.Raycast(position + Vector3.up * 0.25f, Vector3.down, out RaycastHit hit,
                    float.PositiveInfinity, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                position = hit.point;
            }
            GameObject instance = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            instance.GetComponent<TeamFilter>().teamIndex = ownerTeam;
            NetworkServer.Spawn(instance);
        }

        private void Awake()
        {
            // Cached before Start so the static hooks can read the team as soon as the arena is
            // registered.
            team = GetComponent<TeamFilter>();
        }

        private void Start()
        {
            List<CombineInstance> faceParts = new List<CombineInstance>();
            List<CombineInstance> rimParts = new List<CombineInstance>();
            List<CombineInstance> markingParts = new List<CombineInstance>();
            const float step = Mathf.PI * 2f / SegmentCount;
            // 24 × sin(7.5°) ≈ 3.13 m is the chord of one 15-degree segment at the 12 m radius (24
            // = 2 × Radius here). Adding 0.15 gives ≈3.28 m, so neighbouring panels overlap
            // slightly at their joints.
            float segmentWidth = SegmentCount * Mathf.Sin(step / 2f) + 0.15f;

            for (int i = 0; i < SegmentCount; i++)
            {
                float angle = i * Mathf.PI * 2f / SegmentCount;
                Vector3 outward = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                Vector3 position = transform.position + outward * Radius;
                position.y = SamplePanelGround(position);

                // Sampling only the centre misses terrain that drops along a chord.
                // The lowest of the centre and its two edges sets the bottom of one
                // fifteen-degree flat segment, and prevents slope gaps.
                Vector3 tangent = Vector3.Cross(Vector3.up, outward);
                for (int side = -1; side <= 1; side += 2)
                {
                    Vector3 edge = transform.position + outward * Radius + tangent * (segmentWidth * 0.5f * side);
                    position.y = Mathf.Min(position.y, SamplePanelGround(edge));
                }

                // Example: arena at y = 0 and lowest panel sample at −2 gives bottom −2.5 and top
                // 8, a 10.5 m tall box. On flat ground the box is 8.5 m, from −0.5 to 8.
                float bottom = position.y - 0.5f;
                float top = Mathf.Max(position.y, transform.position.y) + 8f;
                GameObject mount = new GameObject("ShieldWallPanel" + i);
                // Parented with world position kept. The mount's scale becomes the box size,
                // because the child BoxCollider keeps its default unit size at local identity:
                // width × height × 0.35 m thick. LookRotation points local Z outward.
                mount.transform.SetParent(transform, true);
                mount.transform.position = new Vector3(position.x, (bottom + top) * 0.5f, position.z);
                mount.transform.rotation = Quaternion.LookRotation(outward);
                mount.transform.localScale = new Vector3(segmentWidth, top - bottom, 0.35f);

                float locallyCoveredHeight = top - bottom;
                float verticalStep = 3.003333f;
                // Flat ground: 8.5 / 3.0033 ≈ 2.83 floors to 2, then the minimum raises it to 3
                // rows covering 9.01 m. A 10.5 m box gives 3.50, so also 3. The 0.001 keeps exact
                // multiples from flooring one row short.
                int rowCount = Mathf.Max(3, Mathf.FloorToInt(locallyCoveredHeight / verticalStep + 0.001f));
                for (int row = 0; row < rowCount; row++)
                {
                    float y = bottom + verticalStep * (row + 0.5f);
                    Vector3 panelPosition = new Vector3(position.x, y, position.z);
                    // Places one shield in world space, then maps it into arena-local space,
                    // because the combined meshes are children of the arena at local identity. The
                    // face ring radius 0.46 × 3.28 m width makes each shield about 3 m across.
                    Matrix4x4 visible = transform.worldToLocalMatrix
                        * Matrix4x4.TRS(panelPosition, Quaternion.LookRotation(outward),
                            new Vector3(segmentWidth * 0.99f, verticalStep, 1f));

                    faceParts.Add(new CombineInstance { mesh = faceMesh, transform = visible });
                    rimParts.Add(new CombineInstance { mesh = rimMesh, transform = visible });
                    // The side loop puts a mark at z = ±0.19, just beyond the face apexes at
                    // ±0.16, so one lambda shows on the outward face of each shield and one on the
                    // inward face.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // Each offset line reaches the opposite edge and turns
                        // through a higher middle crossing, forming one lambda.
                        AddMark(markingParts, visible,
                            new Vector3(-0.17f, -0.22f, side * 0.19f),
                            new Vector3(0f, 0.22f, side * 0.19f));
                        AddMark(markingParts, visible,
                            new Vector3(0f, 0.22f, side * 0.19f),
                            new Vector3(0.17f, -0.22f, side * 0.19f));
                    }
                }

                // Added at local identity under the mount, so its box takes the mount's scale
                // exactly. It sits on the game's collideWithCharacterHullOnly layer, and the walls
                // list collects it for CrossesWall and the ally collision toggling.
                GameObject cubeHolder = new GameObject("ShieldWallCollision" + i);
                cubeHolder.transform.SetParent(mount.transform, false);
                cubeHolder.layer = LayerIndex.collideWithCharacterHullOnly.intVal;
                walls.Add(cubeHolder.AddComponent<BoxCollider>());
            }

            // Each layer becomes a single mesh with a single renderer, rather than one object per
            // shield.
            CreateFormationMesh("BronzeShieldFaces", faceParts, wallMaterial);
            CreateFormationMesh("GoldShieldRims", rimParts, rimMaterial);
            CreateFormationMesh("SpartanLambdaMarkings", markingParts, markingMaterial);

            activeArenas.Add(this);
            // Runs once right away instead of waiting for the first FixedUpdate, so teammates
            // already at the ring are excluded from the walls immediately.
            RefreshAllyCollisions();
            Debug.Log($"[Spartan] Shield arena created: radius={Radius}, walls={walls.Count}, team={team.teamIndex}");
        }

        private float SamplePanelGround(Vector3 point)
        {
            float arenaGround = transform.position.y;
            float fallback = arenaGround - MaximumDownwardCoverage;
            Vector3 startPoint = new Vector3(point.x, arenaGround + 0.25f, point.z);
            float ceilingY = arenaGround + 8f;
            // The upward cast from 0.25 m above the arena centre, with length 7.75 m, reaches
            // exactly the 8 m cap. A low ceiling pulls the start of the downward cast just below
            // it, so a roof overhead is never taken for ground.
            if (Physics.Raycast(startPoint, Vector3.up, out RaycastHit ceiling, 7.75f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                ceilingY = Mathf.Min(ceilingY, ceiling.point.y - 0.05f);
            }

            Vector3 rayStart = new Vector3(point.x, ceilingY, point.z);
            // The cast runs only down to the fallback depth and accepts only surfaces with some
            // upward normal. Example: arena at y = 10 with ground at 3 never reaches the ground
            // within range, so the result is the fallback 6; ground at 8 returns 8.
            if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, Mathf.Max(0.01f, ceilingY - fallback),
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && hit.normal.y > 0.05f)
            {
                return Mathf.Max(fallback, hit.point.y);
            }
            return fallback;
        }

        private static Mesh BuildShieldMesh(bool rim)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            const int Sides = 40;
            // Face: two 40-sided cones, one per side, with the tip at z = ±0.16 and the ring at z
            // = ±0.055. Triangle winding is flipped per side so both halves face away from each
            // other. The ring radius 0.46 falls between the rim's 0.445 and 0.50, so the face edge
            // is tucked inside the rim.
            if (!rim)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    int start = vertices.Count;
                    vertices.Add(new Vector3(0f, 0f, side * 0.16f));
                    for (int i = 0; i < Sides; i++)
                    {
                        float angle = i * Mathf.PI * 2f / Sides;
                        vertices.Add(new Vector3(Mathf.Cos(angle) * 0.46f, Mathf.Sin(angle) * 0.46f, side * 0.055f));
                    }
                    for (int i = 0; i < Sides; i++)
                    {
                        triangles.Add(start);
                        triangles.Add(start + 1 + (side > 0 ? i : (i + 1) % Sides));
                        triangles.Add(start + 1 + (side > 0 ? (i + 1) % Sides : i));
                    }
                }
            }
            else
            {
                // Closed outer and inner bands prevent the rim's displacement
                // from opening along its ring seam.
                for (int segment = 0; segment < Sides; segment++)
                {
                    float angle = segment * Mathf.PI * 2f / Sides;
                    Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                    // Four corners per rim segment: outer and inner radius, at front and back
                    // depth (±0.09), giving a square cross-section.
                    vertices.Add(direction * 0.50f + Vector3.forward * 0.09f);
                    vertices.Add(direction * 0.445f + Vector3.forward * 0.09f);
                    vertices.Add(direction * 0.50f - Vector3.forward * 0.09f);
                    vertices.Add(direction * 0.445f - Vector3.forward * 0.09f);
                }
                for (int segment = 0; segment < Sides; segment++)
                {
                    int start = segment * 4;
                    // Wrapping the last segment back to the first closes the ring. The four quads
                    // are the front, back, outer and inner bands of that segment.
                    int next = ((segment + 1) % Sides) * 4;
                    AddQuad(triangles, start, next, next + 1, start + 1);
                    AddQuad(triangles, start + 2, start + 3, next + 3, next + 2);
                    AddQuad(triangles, start, start + 2, next + 2, next);
                    AddQuad(triangles, start + 1, next + 1, next + 3, start + 3);
                }
            }

            Mesh meshResult = new Mesh
            {
                name = rim ? "SpartanShieldRim" : "SpartanShieldFace"
            };
            meshResult.SetVertices(vertices);
            meshResult.SetTriangles(triangles, 0);
            meshResult.RecalculateNormals();
            meshResult.RecalculateBounds();
            return meshResult;
        }

        private static void AddQuad(List<int> triangles, int a, int b, int c, int d)
        {
            // Both triangles keep the a→b→c winding of the quad, so callers choose which way the
            // quad faces by the order of its corners.
            triangles.Add(a); triangles.Add(b); triangles.Add(c);
            triangles.Add(a); triangles.Add(c); triangles.Add(d);
        }

        private static void AddMark(List<CombineInstance> marks, Matrix4x4 shield,
            Vector3 start, Vector3 end)
        {
            // Turns the unit cube into a thin bar: centred on the midpoint, its Y axis rotated
            // onto the direction, and Y stretched to the length. Example: (−0.17, −0.22) to (0,
            // 0.22) gives a bar ≈0.47 long in shield units, then shaped by the shield matrix.
            Vector3 direction = end - start;
            marks.Add(new CombineInstance
            {
                mesh = barMesh,
                transform = shield * Matrix4x4.TRS((start + end) * 0.5f,
                    Quaternion.FromToRotation(Vector3.up, direction),
                    new Vector3(0.045f, direction.magnitude, 0.04f))
            });
        }

        private void CreateFormationMesh(string name, List<CombineInstance> parts, Material material)
        {
            GameObject cosmetic = new GameObject(name);
            cosmetic.transform.SetParent(transform, false);
            cosmetic.layer = LayerIndex.defaultLayer.intVal;
            Mesh mesh = new Mesh
            {
                name = name,
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            // Merges everything into one submesh and applies each part's matrix.
            mesh.CombineMeshes(parts.ToArray(), true, true);
            cosmetic.AddComponent<MeshFilter>().sharedMesh = mesh;
            cosmetic.AddComponent<MeshRenderer>().sharedMaterial = material;
            combinedMeshes.Add(mesh);
        }

        private bool IsInside(Vector3 point)
        {
            // Horizontal test only, with height ignored and a strict comparison. A point exactly
            // 12 m from the centre counts as outside.
            return Vector3.ProjectOnPlane(point - transform.position, Vector3.up).sqrMagnitude < Radius * Radius;
        }

        private bool CrossesWall(Vector3 from, Vector3 to)
        {
            Vector3 delta = to - from;
            // A segment shorter than 1 mm never counts as crossing.
            if (delta.magnitude < 0.001f) return false;
            Vector3 horizontalDelta = Vector3.ProjectOnPlane(delta, Vector3.up);
            // Finds where the horizontal path comes nearest the centre, clamped to the segment.
            // Example: from (30, 0, 0) to the centre gives time 1, so the nearest point is the end
            // and the box tests run. Purely vertical motion uses the start point.
            float time = horizontalDelta.sqrMagnitude > 0.001f
                ? Mathf.Clamp01(Vector3.Dot(transform.position - from, horizontalDelta) / horizontalDelta.sqrMagnitude)
                : 0f;
            // Use a horizontal band slightly wider than the nominal 12 m
            // radius; segments that never come this close cannot reach a wall.
            Vector3 closestPoint = from + delta * time;
            // 169 is 13². Anything whose nearest horizontal approach is farther than 13 m skips
            // the per-box tests.
            if (Vector3.ProjectOnPlane(closestPoint - transform.position, Vector3.up).sqrMagnitude > 169f)
            {
                return false;
            }
            foreach (Collider c in walls)
            {
                if (c is BoxCollider box && box && box.enabled && SegmentIntersectsBox(from, to, box))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool SegmentIntersectsBox(Vector3 from, Vector3 to, BoxCollider box)
        {
            // Slab test in the box's local space, which takes in the panel's scale and rotation.
            // The segment runs from parameter 0 to 1, and enter/exit narrow that interval.
            Vector3 start = box.transform.InverseTransformPoint(from) - box.center;
            Vector3 delta = box.transform.InverseTransformPoint(to) - box.center - start;
            Vector3 half = box.size * 0.5f;
            float enter = 0f;
            float exit = 1f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(delta[axis]) < 0.00001f)
                {
                    // On an axis the segment doesn't move along, it must already lie within that
                    // slab.
                    if (start[axis] < -half[axis] || start[axis] > half[axis])
                    {
                        return false;
                    }
                    continue;
                }
                // Example: start x = −2, delta x = 4, half 0.5 gives 0.375 and 0.625, so the
                // segment is inside this slab over that part of its length.
                float first = (-half[axis] - start[axis]) / delta[axis];
                float second = (half[axis] - start[axis]) / delta[axis];
                enter = Mathf.Max(enter, Mathf.Min(first, second));
                exit = Mathf.Min(exit, Mathf.Max(first, second));
                if (enter > exit) return false;
            }
            return true;
        }

        private static bool FilterIncomingBullet(On.RoR2.BulletAttack.orig_DefaultHitCallbackImplementation orig,
            BulletAttack attack, ref BulletAttack.BulletHit hit)
        {
            // Hitscan weapons do not create a projectile controller. Intercept
            // their validated hurtbox result before bullet-specific callbacks.
            HurtBox hurtBox = hit.hitHurtBox ? hit.hitHurtBox
                : (hit.collider ? hit.collider.GetComponent<HurtBox>() : null);
            HealthComponent victim = hurtBox ? hurtBox.healthComponent
                : (hit.entityObject ? hit.entityObject.GetComponent<HealthComponent>() : null);
            // No owner or no health component to protect means the original handles the hit
            // unchanged.
            if (attack.owner && victim)
            {
                TeamIndex attackerTeam = TeamComponent.GetObjectTeam(attack.owner);
                foreach (ShieldWallArena arena in activeArenas)
                {
                    if (!arena || !arena.team || !victim.body || !victim.body.teamComponent
                        || victim.body.teamComponent.teamIndex != arena.team.teamIndex) continue;
                    // Only teams that are hostile to the arena's team are tested.
                    if (TeamMask.GetUnprotectedTeams(arena.team.teamIndex).HasTeam(attackerTeam))
                    {
                        arena.damageChecks++;
                        // The bullet's hit point must be inside, its origin outside, and its line
                        // must pass through a wall box. Returning false skips the original
                        // callback, so none of its hit handling runs.
                        if (arena.IsInside(hit.point) && !arena.IsInside(attack.origin)
                            && arena.CrossesWall(attack.origin, hit.point))
                        {
                            arena.blockedDamage++;
                            // Logs only when this is the arena's first counted block of either
                            // kind, because damage-hook blocks use the same counter.
                            if (arena.blockedDamage == 1)
                                Debug.Log($"[Spartan] Shield blocked hitscan from {attack.owner.name}");
                            return false;
                        }
                    }
                }
            }
            return orig(attack, ref hit);
        }

        private static void FilterIncomingDamage(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
            HealthComponent victim, DamageInfo info)
        {
            // Server only. Damage-over-time ticks, zero damage, already rejected hits and hits
            // without an attacker pass straight through.
            if (NetworkServer.active && victim && victim.body && info.attacker && !info.rejected
                && info.dotIndex == DotController.DotIndex.None && info.damage > 0f)
            {
                TeamIndex victimTeam = victim.body.teamComponent
                    ? victim.body.teamComponent.teamIndex : TeamIndex.None;
                TeamIndex attackerTeam = TeamComponent.GetObjectTeam(info.attacker);
                CharacterBody attackerBody = info.attacker.GetComponent<CharacterBody>();
                // The test uses the attacker's current position, not where a projectile or effect
                // came from.
                Vector3 sourcePosition = attackerBody ? attackerBody.corePosition : info.attacker.transform.position;

                foreach (ShieldWallArena arena in activeArenas)
                {
                    // A victim without a team component gets TeamIndex.None, which matches only an
                    // arena whose team is also None.
                    if (!arena || !arena.team || arena.team.teamIndex != victimTeam) continue;
                    if (!TeamMask.GetUnprotectedTeams(victimTeam).HasTeam(attackerTeam)) continue;
                    arena.damageChecks++;
                    // Logs diagnostics once per arena, on its first hostile hit against its team,
                    // whether or not that hit is blocked.
                    if (!arena.loggedFirstAttack)
                    {
                        arena.loggedFirstAttack = true;
                        Debug.Log($"[Spartan] Arena incoming attack: attacker={info.attacker.name}; source={sourcePosition}; " +
                            $"victim={victim.body.corePosition}; arena={arena.transform.position}; " +
                            $"sourceInside={arena.IsInside(sourcePosition)}; victimInside={arena.IsInside(victim.body.corePosition)}; " +
                            $"crossesWall={arena.CrossesWall(sourcePosition, victim.body.corePosition)}");
                    }
                    if (arena.IsInside(victim.body.corePosition) && !arena.IsInside(sourcePosition)
                        && arena.CrossesWall(sourcePosition, victim.body.corePosition))
                    {
                        arena.blockedDamage++;
                        // Suppress the complete hit, including impact and
                        // afflictive effects.
                        info.rejected = true;
                        info.damage = 0f;
                        info.force = Vector3.zero;
                        info.procCoefficient = 0f;
                        // Returning here means the original TakeDamageProcess never runs for this
                        // hit.
                        return;
                    }
                }
            }
            orig(victim, info);
        }

        private void AbsorbIncomingProjectiles()
        {
            if (!team) return;
            TeamMask enemies = TeamMask.GetUnprotectedTeams(team.teamIndex);
            // Iterates a copy, so destroying projectiles inside the loop cannot change the list
            // being walked.
            var active = new List<ProjectileController>(InstanceTracker.GetInstancesList<ProjectileController>());
            foreach (ProjectileController projectile in active)
            {
                if (!projectile || !projectile.teamFilter || !enemies.HasTeam(projectile.teamFilter.teamIndex)) continue;
                Rigidbody body = projectile.GetComponent<Rigidbody>();
                Vector3 current = body ? body.position : projectile.transform.position;
                Vector3 previous;
                if (!previousProjectiles.TryGetValue(projectile, out previous))
                {
                    // The first server observation is one bounded physics step
                    // behind, keeping projectiles created adjacent to the wall
                    // (including inside the barrel) from being rewound incorrectly.
                    previous = current - (body ? body.velocity : Vector3.zero) * Time.fixedDeltaTime;
                    // The projectile controller is spawned from its owner action.
                    // Never adopt a starting point that is already behind the wall
                    // while the owner is outside; hitscan never enters this path.
                    if (IsInside(previous) && projectile.owner)
                    {
                        CharacterBody ownerBody = projectile.owner.GetComponent<CharacterBody>();
                        Vector3 ownerPosition = ownerBody ? ownerBody.corePosition : projectile.owner.transform.position;
                        // If the back-step already lands inside but the owner stands outside, the
                        // owner's position becomes the start. This lets a projectile spawned just
                        // past the wall still register as crossing.
                        if (!IsInside(ownerPosition)) previous = ownerPosition;
                    }
                }
                // Projectiles that start inside, or that never cross a box, are only tracked.
                // Enemies already inside the ring can therefore shoot freely.
                if (!IsInside(previous) && CrossesWall(previous, current))
                {
                    previousProjectiles[projectile] = previous;
                    absorbedProjectiles++;
                    // A validated enemy crossing into the wall is destroyed
                    // server-side and replicated by NetworkServer.
                    NetworkServer.Destroy(projectile.gameObject);
                }
                else
                {
                    previousProjectiles[projectile] = current;
                }
            }
        }

        private void RefreshAllyCollisions()
        {
            // Runs on every peer, because ignoring collisions is local physics state.
            if (!team) return;

            List<Collider> obsolete = new List<Collider>();
            foreach (var pair in ignoredAllies)
            {
                // Entries are dropped when the collider or body is destroyed or the body changes
                // team. Walls are restored only for colliders that still exist.
                if (!pair.Key || !pair.Value || !pair.Value.teamComponent
                    || pair.Value.teamComponent.teamIndex != team.teamIndex)
                {
                    obsolete.Add(pair.Key);
                }
            }
            foreach (Collider collider in obsolete)
            {
                if (collider)
                {
                    foreach (Collider wall in walls)
                    {
                        if (wall) Physics.IgnoreCollision(collider, wall, false);
                    }
                }
                ignoredAllies.Remove(collider);
            }

            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.teamComponent || body.teamComponent.teamIndex != team.teamIndex) continue;
                // 3600 is 60². Only same-team bodies within 60 m of the centre get their colliders
                // excluded.
                if ((body.corePosition - transform.position).sqrMagnitude > 3600f) continue;
                Collider[] colliders = body.GetComponentsInChildren<Collider>();
                foreach (Collider collider in colliders)
                {
                    // Triggers are skipped. Colliders already in the map are skipped, so each is
                    // toggled only once.
                    if (!collider || collider.isTrigger || ignoredAllies.ContainsKey(collider)) continue;
                    foreach (Collider wall in walls) Physics.IgnoreCollision(collider, wall, true);
                    ignoredAllies.Add(collider, body);
                }
            }
        }

        private void FixedUpdate()
        {
            // Age runs on every peer, but only the server destroys the arena; clients wait for the
            // network destroy.
            age += Time.fixedDeltaTime;
            if (NetworkServer.active && age >= Lifetime)
            {
                NetworkServer.Destroy(gameObject);
                return;
            }
            RefreshAllyCollisions();
            if (NetworkServer.active) AbsorbIncomingProjectiles();
        }

        private void OnDestroy()
        {
            // Removed first, so the static hooks stop considering this arena.
            activeArenas.Remove(this);
            // A non-empty walls list means Start ran, so the log only covers arenas that were
            // built.
            if (NetworkServer.active && walls.Count > 0)
            {
                Debug.Log($"[Spartan] Arena protection results: checked={damageChecks}; damageBlocked={blockedDamage}; projectilesAbsorbed={absorbedProjectiles}");
            }
            foreach (Mesh mesh in combinedMeshes)
            {
                if (mesh) UnityEngine.Object.Destroy(mesh);
            }
            // Turns collisions back on for every surviving excluded collider against each
            // remaining wall.
            foreach (var pair in ignoredAllies)
            {
                if (!pair.Key) continue;
                foreach (Collider wall in walls)
                {
                    if (wall) Physics.IgnoreCollision(pair.Key, wall, false);
                }
            }
        }
    }
}
