/*
 * Builds a ring of translucent shield panels around a ground point for a fixed lifetime, with one
 * box collider per panel that the arena's own team can walk through. It also filters hostile
 * hitscan hits, direct damage and projectiles that pass the ring from outside to inside. Init must
 * run once first: it builds the shared network prefab, materials and meshes and installs three
 * global hooks, and Spawn (server only) then places an instance for a team. Each instance lays out
 * its panels and combined render meshes in Start and registers in the static activeArenas set that
 * the hooks walk. FixedUpdate keeps allies' colliders ignoring the walls, destroys crossing enemy
 * projectiles on the server and ends the arena after Lifetime, and OnDestroy undoes the
 * registration and the collision exceptions.
 */
using System.Collections.Generic; using R2API; using RoR2; using RoR2.Projectile; using UnityEngine; using UnityEngine.Networking; namespace SpartanMod.Survivors.Spartan.Components { public class ShieldWallArena : MonoBehaviour { public const float Radius = 12f, Lifetime = 8f; private const int SegmentCount = 24; private const float MaximumDownwardCoverage = 4f; private static GameObject prefab; private static Material wallMaterial, rimMaterial, markingMaterial; private static Mesh faceMesh, rimMesh, barMesh; private static bool initialized; private static readonly HashSet<ShieldWallArena> activeArenas = new HashSet<ShieldWallArena>(); private TeamFilter team; private float age; private readonly List<Mesh> combinedMeshes = new List<Mesh>(); private readonly List<Collider> walls = new List<Collider>(); private readonly Dictionary<Collider, CharacterBody> ignoredAllies = new Dictionary<Collider, CharacterBody>(); private readonly Dictionary<ProjectileController, Vector3> previousProjectiles = new Dictionary<ProjectileController, Vector3>(); private int damageChecks, blockedDamage, absorbedProjectiles; private bool loggedFirstAttack;
		/// <summary>
		/// The holder stays inactive so the prefab template never runs Awake or Start, and
		/// DontDestroyOnLoad keeps it across scene loads. The kinematic Rigidbody on the root makes
		/// the child wall colliders a compound body, which lets FilterCollision find the arena
		/// through collider.attachedRigidbody. A temporary cube primitive is created only to borrow
		/// its shared mesh for the marking bars. The initialized flag keeps the hooks from being
		/// added twice.
		/// </summary>
		public static void Init() { if (initialized) return; GameObject holder = new GameObject("SpartanArenaPrefabHolder"); holder.SetActive(false); Object.DontDestroyOnLoad(holder); prefab = new GameObject("SpartanShieldWallArena"); prefab.transform.SetParent(holder.transform, false); prefab.AddComponent<NetworkIdentity>(); prefab.AddComponent<TeamFilter>(); Rigidbody body = prefab.AddComponent<Rigidbody>(); body.isKinematic = true; body.useGravity = false; prefab.AddComponent<ShieldWallArena>(); wallMaterial = CreateTransparentShieldMaterial(new Color(0.48f, 0.27f, 0.1f, 0.4f)); rimMaterial = CreateTransparentShieldMaterial(new Color(0.85f, 0.63f, 0.24f, 0.6f)); markingMaterial = CreateTransparentShieldMaterial(new Color(0.42f, 0.025f, 0.015f, 0.65f)); faceMesh = BuildShieldMesh(false); rimMesh = BuildShieldMesh(true); GameObject bar = GameObject.CreatePrimitive(PrimitiveType.Cube); barMesh = bar.GetComponent<MeshFilter>().sharedMesh; Object.DestroyImmediate(bar); PrefabAPI.RegisterNetworkPrefab(prefab); On.RoR2.CharacterMotor.IsColliderValidForCollisions += FilterCollision; On.RoR2.HealthComponent.TakeDamageProcess += FilterIncomingDamage; On.RoR2.BulletAttack.DefaultHitCallbackImplementation += FilterIncomingBullet; initialized = true; }
		/// <summary>
		/// The first shader found is used, with Standard as the fallback. Which branch applies is
		/// decided by whether the shader exposes _TintColor. Both branches alpha-blend in the
		/// transparent queue (3000), and depth writing is turned off where the shader supports it,
		/// so walls behind walls stay visible.
		/// </summary>
		private static Material CreateTransparentShieldMaterial(Color tint) { Shader shader = Shader.Find("Hopoo Games/FX/Cloud Remap"); if (!shader) shader = Shader.Find("Standard"); Material material = new Material(shader); material.SetOverrideTag("RenderType", "Transparent"); material.renderQueue = 3000; material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha); material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha); if (material.HasProperty("_ZWrite")) material.SetInt("_ZWrite", 0); material.SetTexture("_MainTex", Texture2D.whiteTexture); if (material.HasProperty("_TintColor")) { material.SetColor("_TintColor", tint); material.EnableKeyword("DISABLEREMAP"); material.SetFloat("_AlphaBoost", 1f); material.SetFloat("_AlphaBias", 0f); material.SetFloat("_Boost", 1f); material.SetFloat("_InvFade", 0f); material.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Back); material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual); } else { material.SetColor("_Color", tint); material.SetFloat("_Mode", 2f); material.EnableKeyword("_ALPHABLEND_ON"); material.DisableKeyword("_ALPHATEST_ON"); material.DisableKeyword("_ALPHAPREMULTIPLY_ON"); } return material; }
		/// <summary>
		/// Only the hooks are removed; the prefab and shared assets stay alive.
		/// </summary>
		public static void Shutdown() { if (!initialized) return; On.RoR2.CharacterMotor.IsColliderValidForCollisions -= FilterCollision; On.RoR2.HealthComponent.TakeDamageProcess -= FilterIncomingDamage; On.RoR2.BulletAttack.DefaultHitCallbackImplementation -= FilterIncomingBullet; initialized = false; }
		/// <summary>
		/// A false result makes the character motor treat a wall collider as passable for bodies on
		/// the arena's team, on top of the physics-level exceptions set up in
		/// RefreshAllyCollisions. Every other collider still goes to the original check.
		/// </summary>
		private static bool FilterCollision(On.RoR2.CharacterMotor.orig_IsColliderValidForCollisions orig, CharacterMotor motor, Collider collider) { if (collider && collider.attachedRigidbody) { ShieldWallArena arena = collider.attachedRigidbody.GetComponent<ShieldWallArena>(); if (arena && arena.team && motor.body && motor.body.teamComponent && motor.body.teamComponent.teamIndex == arena.team.teamIndex) return false; } return orig(motor, collider); }
		/// <summary>
		/// The ground raycast starts 0.25 above the given point so a position just inside the floor
		/// still hits it; if nothing is hit, the point is used unchanged. The team is set before
		/// NetworkServer.Spawn so clients receive it with the object.
		/// </summary>
		public static void Spawn(Vector3 position, TeamIndex ownerTeam) { if (!NetworkServer.active || !prefab) return; if (Physics.Raycast(position + Vector3.up * 0.25f, Vector3.down, out RaycastHit hit, float.PositiveInfinity, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) position = hit.point; GameObject instance = Object.Instantiate(prefab, position, Quaternion.identity); instance.GetComponent<TeamFilter>().teamIndex = ownerTeam; NetworkServer.Spawn(instance); }
		private void Awake() { team = GetComponent<TeamFilter>(); }
		/// <summary>
		/// segmentLength is the chord of a 24-sided ring plus a 0.15 overlap: 2 × 12 × sin(7.5°) ≈
		/// 3.13, giving about 3.28, so neighbouring panels meet without gaps.
		/// </summary>
		private void Start() { List<CombineInstance> faces = new List<CombineInstance>(), rims = new List<CombineInstance>(), marks = new List<CombineInstance>(); float segmentLength = 2f * ShieldWallArena.Radius * Mathf.Sin(Mathf.PI / SegmentCount) + 0.15f;
			// Panels are 15° apart. The normal points outward from the centre and the tangent runs
			// along the wall.
			for (int i = 0; i < SegmentCount; i++) { float angle = i * Mathf.PI * 2f / SegmentCount; Vector3 normal = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)); Vector3 tangent = Vector3.Cross(Vector3.up, normal); Vector3 position = transform.position + normal * ShieldWallArena.Radius; position.y = SamplePanelGround(position);
				// Ground is also sampled at both panel ends, and the panel sits on the lowest of
				// the three samples.
				for (int side = -1; side <= 1; side += 2) { Vector3 sample = transform.position + normal * ShieldWallArena.Radius + tangent * (segmentLength * 0.5f * side); position.y = Mathf.Min(position.y, SamplePanelGround(sample)); }
				// The panel reaches from 0.5 below that ground to 8 above whichever is higher, the
				// ground or the arena origin.
				float panelBottom = position.y - 0.5f, panelTop = Mathf.Max(position.y, transform.position.y) + 8f;
				// The panel's scale sizes its child BoxCollider, since a default box is a unit
				// cube. The result is segmentLength wide, panel-height tall and 0.35 thick, with
				// local z pointing outward.
				GameObject panel = new GameObject("ShieldCollisionMount"); panel.name = "ShieldWallPanel" + i; panel.transform.SetParent(transform, true); panel.transform.position = new Vector3(position.x, (panelBottom + panelTop) * 0.5f, position.z); panel.transform.rotation = Quaternion.LookRotation(normal); panel.transform.localScale = new Vector3(segmentLength, panelTop - panelBottom, 0.35f);
				// On flat ground the panel is 8.5 tall, 8.5 / 3.003333 ≈ 2.83 floors to 2, and the
				// minimum of 3 rows applies. The three rows reach about 9.01, slightly above the
				// panel top.
				float panelHeight = panelTop - panelBottom; int shieldRows = Mathf.Max(3, Mathf.FloorToInt(panelHeight / 3.003333f + 0.001f));
				// The row matrix is expressed in the arena's local space because the combined
				// meshes are children of the arena. The 0.99 width factor leaves a small gap
				// between neighbouring discs.
				for (int row = 0; row < shieldRows; row++) { float rowBottom = panelBottom + 3.003333f * row, rowCenterHeight = rowBottom + 1.5016665f; Vector3 rowCenter = new Vector3(position.x, rowCenterHeight, position.z); Matrix4x4 shield = transform.worldToLocalMatrix * Matrix4x4.TRS(rowCenter, Quaternion.LookRotation(normal), new Vector3(segmentLength * 0.99f, 3.003333f, 1f)); faces.Add(new CombineInstance { mesh = faceMesh, transform = shield }); rims.Add(new CombineInstance { mesh = rimMesh, transform = shield });
					// Two bars, rising from lower left to a top point and falling to lower right,
					// are placed at z ±0.19 so the pair shows on both faces of the disc.
					for (int side = -1; side <= 1; side += 2) { AddMark(marks, shield, new Vector3(-0.17f, -0.22f, side * 0.19f), new Vector3(0f, 0.22f, side * 0.19f)); AddMark(marks, shield, new Vector3(0f, 0.22f, side * 0.19f), new Vector3(0.17f, -0.22f, side * 0.19f)); }
				}
				// The collider is added without a size, so it inherits the panel's scale. Its
				// layer only collides with character hulls. The walls list feeds both CrossesWall
				// and the ally collision exceptions.
				GameObject wall = new GameObject("ShieldWallCollision" + i); wall.transform.SetParent(panel.transform, false); wall.layer = LayerIndex.collideWithCharacterHullOnly.intVal; walls.Add(wall.AddComponent<BoxCollider>()); }
			// Registering in activeArenas is what makes the static hooks consider this arena.
			// Refreshing ally collisions right away covers allies already standing on a wall
			// before the first FixedUpdate.
			CreateFormationMesh("BronzeShieldFaces", faces, wallMaterial); CreateFormationMesh("GoldShieldRims", rims, rimMaterial); CreateFormationMesh("SpartanLambdaMarkings", marks, markingMaterial); activeArenas.Add(this); RefreshAllyCollisions(); Debug.Log("[Spartan] Shield arena created: radius=" + ShieldWallArena.Radius + ", walls=" + walls.Count + ", team=" + team.teamIndex); }
		/// <summary>
		/// The search window runs from 4 below to 8 above the origin. An upward ray finds any
		/// ceiling and lowers the top to just under it, so the downward ray does not start inside
		/// geometry above. Only upward-facing hits (normal.y &gt; 0.05) count as ground; otherwise
		/// the lowest allowed height is returned.
		/// </summary>
		private float SamplePanelGround(Vector3 point) { float bottom = transform.position.y - MaximumDownwardCoverage, top = transform.position.y + 8f; if (Physics.Raycast(new Vector3(point.x, transform.position.y + 0.25f, point.z), Vector3.up, out RaycastHit obstruction, 7.75f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) top = Mathf.Min(top, obstruction.point.y - 0.05f); if (Physics.Raycast(new Vector3(point.x, top, point.z), Vector3.down, out RaycastHit hit, Mathf.Max(0.01f, top - bottom), LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && hit.normal.y > 0.05f) return Mathf.Max(bottom, hit.point.y); return bottom; }
		private static Mesh BuildShieldMesh(bool rim) { List<Vector3> vertices = new List<Vector3>(); List<int> triangles = new List<int>();
			if (!rim) {
				// Each face is a fan of 40 triangles around a centre vertex pushed out to z ±0.16,
				// which gives a shallow dome on a 0.46-radius edge. The winding order is swapped
				// on the negative side so both faces point outward.
				for (int side = -1; side <= 1; side += 2) { int start = vertices.Count; vertices.Add(new Vector3(0f, 0f, side * 0.16f)); for (int i = 0; i < 40; i++) { float angle = i * Mathf.PI * 2f / 40; vertices.Add(new Vector3(Mathf.Cos(angle) * 0.46f, Mathf.Sin(angle) * 0.46f, side * 0.055f)); } for (int i = 0; i < 40; i++) { triangles.Add(start); triangles.Add(start + 1 + (side > 0 ? i : (i + 1) % 40)); triangles.Add(start + 1 + (side > 0 ? (i + 1) % 40 : i)); } }
			} else {
				// Four vertices per angle: outer radius 0.5 and inner radius 0.445, each at front
				// and back depth ±0.09.
				for (int i = 0; i < 40; i++) { float angle = i * Mathf.PI * 2f / 40; Vector3 outward = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f); vertices.Add(outward * 0.5f + Vector3.forward * 0.09f); vertices.Add(outward * 0.445f + Vector3.forward * 0.09f); vertices.Add(outward * 0.5f - Vector3.forward * 0.09f); vertices.Add(outward * 0.445f - Vector3.forward * 0.09f); }
				// The four quads per step are the front ring, the back ring, the outer band and
				// the inner band. b wraps to 0 after the 40th step to close the loop.
				for (int i = 0; i < 40; i++) { int a = i * 4, b = ((i + 1) % 40) * 4; AddQuad(triangles, a, b, b + 1, a + 1); AddQuad(triangles, a + 2, a + 3, b + 3, b + 2); AddQuad(triangles, a, a + 2, b + 2, b); AddQuad(triangles, a + 1, b + 1, b + 3, a + 3); }
			}
			// Normals are averaged over shared vertices, so the dome and the bands shade smoothly.
			Mesh mesh = new Mesh { name = rim ? "SpartanShieldRim" : "SpartanShieldFace" }; mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); return mesh; }
		private static void AddQuad(List<int> triangles, int a, int b, int c, int d) { triangles.Add(a); triangles.Add(b); triangles.Add(c); triangles.Add(a); triangles.Add(c); triangles.Add(d); }
		/// <summary>
		/// The unit cube is moved to the bar's midpoint, its y axis is turned toward the end point
		/// and it is stretched to the bar's length. For example, (-0.17,-0.22)→(0,0.22) gives a
		/// length of about 0.472.
		/// </summary>
		private static void AddMark(List<CombineInstance> marks, Matrix4x4 shield, Vector3 start, Vector3 end) { Vector3 delta = end - start; marks.Add(new CombineInstance { mesh = barMesh, transform = shield * Matrix4x4.TRS((start + end) * 0.5f, Quaternion.FromToRotation(Vector3.up, delta), new Vector3(0.045f, delta.magnitude, 0.04f)) }); }
		/// <summary>
		/// 32-bit indices lift the 65535-vertex limit for tall rings with many rows. The merged
		/// mesh is kept in combinedMeshes so OnDestroy can free it.
		/// </summary>
		private void CreateFormationMesh(string name, List<CombineInstance> parts, Material material) { GameObject child = new GameObject(name); child.transform.SetParent(transform, false); child.layer = LayerIndex.defaultLayer.intVal; Mesh combined = new Mesh { name = name, indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 }; combined.CombineMeshes(parts.ToArray(), true, true); child.AddComponent<MeshFilter>().sharedMesh = combined; child.AddComponent<MeshRenderer>().sharedMaterial = material; combinedMeshes.Add(combined); }
		/// <summary>
		/// Only horizontal distance counts, strictly under Radius; a point high above the ring
		/// still counts as inside.
		/// </summary>
		private bool IsInside(Vector3 point) { return Vector3.ProjectOnPlane(point - transform.position, Vector3.up).sqrMagnitude < ShieldWallArena.Radius * ShieldWallArena.Radius; }
		/// <summary>
		/// Zero-length segments never cross. If the point of the segment nearest the centre,
		/// measured horizontally, is more than Radius + 1 away, the whole segment misses the ring
		/// and the box tests are skipped.
		/// </summary>
		private bool CrossesWall(Vector3 from, Vector3 to) { Vector3 step = to - from; float distance = step.magnitude; if (distance < 0.001f) return false; Vector3 flatStep = Vector3.ProjectOnPlane(step, Vector3.up); float flatTime = flatStep.sqrMagnitude > 0.001f ? Mathf.Clamp01(Vector3.Dot(transform.position - from, flatStep) / flatStep.sqrMagnitude) : 0f; Vector3 flatClosest = from + step * flatTime; if (Vector3.ProjectOnPlane(flatClosest - transform.position, Vector3.up).sqrMagnitude > (ShieldWallArena.Radius + 1f) * (ShieldWallArena.Radius + 1f)) return false;
			foreach (Collider collider in walls) { if (collider is BoxCollider box && box && box.enabled && SegmentIntersectsBox(from, to, box)) return true; }
			return false; }
		/// <summary>
		/// Both ends are taken into the collider's unscaled local frame, so the box is just ±size/2
		/// around its centre.
		/// </summary>
		private static bool SegmentIntersectsBox(Vector3 from, Vector3 to, BoxCollider box) { Vector3 localStart = box.transform.InverseTransformPoint(from) - box.center, localEnd = box.transform.InverseTransformPoint(to) - box.center, delta = localEnd - localStart, half = box.size * 0.5f; float enter = 0f, leave = 1f;
			// This is a slab test. For each axis the segment's parameter range inside the slab is
			// intersected with [0,1], and an empty range means a miss. A segment parallel to an
			// axis misses if it starts outside that slab.
			for (int axis = 0; axis < 3; axis++) { if (Mathf.Abs(delta[axis]) < 0.00001f) { if (localStart[axis] < -half[axis] || localStart[axis] > half[axis]) return false; continue; } float one = (-half[axis] - localStart[axis]) / delta[axis], two = (half[axis] - localStart[axis]) / delta[axis]; enter = Mathf.Max(enter, Mathf.Min(one, two)); leave = Mathf.Min(leave, Mathf.Max(one, two)); if (enter > leave) return false; }
			return true; }
		/// <summary>
		/// When the hit is blocked, the original handling is skipped and false is returned
		/// directly.
		/// </summary>
		private static bool FilterIncomingBullet(On.RoR2.BulletAttack.orig_DefaultHitCallbackImplementation orig, BulletAttack attack, ref BulletAttack.BulletHit hit) {
			// The hurt box falls back to a HurtBox on the hit collider, and the health component
			// falls back to one on the hit entity.
			HurtBox target = hit.hitHurtBox ? hit.hitHurtBox : (hit.collider ? hit.collider.GetComponent<HurtBox>() : null);
			HealthComponent health = target ? target.healthComponent : (hit.entityObject ? hit.entityObject.GetComponent<HealthComponent>() : null);
			// An arena applies only when the target is on its team and the shooter's team is in
			// that team's unprotected mask. damageChecks counts every hit that reaches this test.
			if (attack.owner && health) { TeamIndex sourceTeam = TeamComponent.GetObjectTeam(attack.owner); foreach (ShieldWallArena arena in activeArenas) { if (!arena || !arena.team || !health.body || !health.body.teamComponent || health.body.teamComponent.teamIndex != arena.team.teamIndex || !TeamMask.GetUnprotectedTeams(arena.team.teamIndex).HasTeam(sourceTeam)) continue; arena.damageChecks++;
				// The shot is blocked only when it comes from outside, lands inside and its path
				// from the bullet origin to the hit point meets a wall. Only the first block per
				// arena is logged.
				if (arena.IsInside(hit.point) && !arena.IsInside(attack.origin) && arena.CrossesWall(attack.origin, hit.point)) { arena.blockedDamage++; if (arena.blockedDamage == 1) Debug.Log("[Spartan] Shield blocked hitscan from " + attack.owner.name); return false; } } }
			return orig(attack, ref hit); }
		/// <summary>
		/// This runs on the server only. It skips rejected hits, damage over time, damage that is
		/// zero or less, and attacks without an attacker. The source position is the attacker's
		/// body core if it has one, otherwise its transform.
		/// </summary>
		private static void FilterIncomingDamage(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent victim, DamageInfo info) { if (NetworkServer.active && victim && victim.body && info.attacker && !info.rejected && info.dotIndex == DotController.DotIndex.None && info.damage > 0f) { TeamIndex victimTeam = victim.body.teamComponent ? victim.body.teamComponent.teamIndex : TeamIndex.None; TeamIndex sourceTeam = TeamComponent.GetObjectTeam(info.attacker); CharacterBody sourceBody = info.attacker.GetComponent<CharacterBody>(); Vector3 source = sourceBody ? sourceBody.corePosition : info.attacker.transform.position; foreach (ShieldWallArena arena in activeArenas) { if (!arena || !arena.team || arena.team.teamIndex != victimTeam || !TeamMask.GetUnprotectedTeams(victimTeam).HasTeam(sourceTeam)) continue; arena.damageChecks++;
				// Logs the first qualifying attack per arena, whether it is blocked or not.
				if (!arena.loggedFirstAttack) { arena.loggedFirstAttack = true; Debug.Log("[Spartan] Arena incoming attack: attacker=" + info.attacker.name + "; source=" + source + "; victim=" + victim.body.corePosition + "; arena=" + arena.transform.position + "; sourceInside=" + arena.IsInside(source) + "; victimInside=" + arena.IsInside(victim.body.corePosition) + "; crossesWall=" + arena.CrossesWall(source, victim.body.corePosition)); }
				// Only the transition from outside to inside is protected; all movement fully within the arena remains untouched.
				if (arena.IsInside(victim.body.corePosition) && !arena.IsInside(source) && arena.CrossesWall(source, victim.body.corePosition)) { arena.blockedDamage++; info.rejected = true; info.damage = 0f; info.force = Vector3.zero; info.procCoefficient = 0f; return; } } } orig(victim, info); }
		/// <summary>
		/// The tracker list is copied first because destroying projectiles during the loop could
		/// change it.
		/// </summary>
		private void AbsorbIncomingProjectiles() { if (!team) return; TeamMask enemies = TeamMask.GetUnprotectedTeams(team.teamIndex); List<ProjectileController> projectiles = new List<ProjectileController>(InstanceTracker.GetInstancesList<ProjectileController>());
			// Positions are tracked per projectile between fixed steps. A new projectile's
			// previous position is estimated one fixed step back along its velocity. If that
			// estimate is already inside while the owner stands outside, the owner's position is
			// used instead, so a shot that spawns past the wall is still traced from outside.
			foreach (ProjectileController projectile in projectiles) { if (!projectile || !projectile.teamFilter || !enemies.HasTeam(projectile.teamFilter.teamIndex)) continue; Rigidbody body = projectile.GetComponent<Rigidbody>(); Vector3 current = body ? body.position : projectile.transform.position; if (!previousProjectiles.TryGetValue(projectile, out Vector3 previous)) { Rigidbody velocityBody = projectile.GetComponent<Rigidbody>(); previous = current - (velocityBody ? velocityBody.velocity : Vector3.zero) * Time.fixedDeltaTime; if (IsInside(previous) && projectile.owner) { CharacterBody ownerBody = projectile.owner.GetComponent<CharacterBody>(); Vector3 ownerPosition = ownerBody ? ownerBody.corePosition : projectile.owner.transform.position; if (!IsInside(ownerPosition)) previous = ownerPosition; } }
				// Inside-to-outside or inside-only movement is left alone. The stored position is
				// updated every step so the next step tests only its own movement.
				if (!IsInside(previous) && CrossesWall(previous, current)) { previousProjectiles[projectile] = previous; absorbedProjectiles++; NetworkServer.Destroy(projectile.gameObject); } else previousProjectiles[projectile] = current; } }
		/// <summary>
		/// Entries are stale when the collider or body is gone or the body has changed team. Their
		/// collisions with every wall are restored before they are removed.
		/// </summary>
		private void RefreshAllyCollisions() { if (!team) return; List<Collider> staleKeys = new List<Collider>(); foreach (KeyValuePair<Collider, CharacterBody> pair in ignoredAllies) if (!pair.Key || !pair.Value || !pair.Value.teamComponent || pair.Value.teamComponent.teamIndex != team.teamIndex) staleKeys.Add(pair.Key); foreach (Collider collider in staleKeys) { if (collider) foreach (Collider wall in walls) if (wall) Physics.IgnoreCollision(collider, wall, false); ignoredAllies.Remove(collider); }
			// Allies within 60 units have every non-trigger collider set to ignore all walls. The
			// dictionary keeps each collider from being processed twice.
			foreach (CharacterBody body in CharacterBody.readOnlyInstancesList) { if (!body || !body.teamComponent || body.teamComponent.teamIndex != team.teamIndex || (body.corePosition - transform.position).sqrMagnitude > 60f * 60f) continue; foreach (Collider collider in body.GetComponentsInChildren<Collider>()) { if (!collider || collider.isTrigger || ignoredAllies.ContainsKey(collider)) continue; foreach (Collider wall in walls) Physics.IgnoreCollision(collider, wall, true); ignoredAllies.Add(collider, body); } } }
		/// <summary>
		/// Age advances on every peer, but only the server destroys the arena. Ally collision
		/// refresh also runs on clients so their local physics lets allies through.
		/// </summary>
		private void FixedUpdate() { age += Time.fixedDeltaTime; if (NetworkServer.active && age >= Lifetime) { NetworkServer.Destroy(gameObject); return; } RefreshAllyCollisions(); if (NetworkServer.active) AbsorbIncomingProjectiles(); }
		/// <summary>
		/// The arena leaves activeArenas first so the hooks stop considering it. Only the
		/// per-instance combined meshes are destroyed, not the shared static ones, and every
		/// collision exception is reverted.
		/// </summary>
		private void OnDestroy() { activeArenas.Remove(this); if (NetworkServer.active && walls.Count > 0) Debug.Log("[Spartan] Arena protection results: checked=" + damageChecks + "; damageBlocked=" + blockedDamage + "; projectilesAbsorbed=" + absorbedProjectiles); foreach (Mesh mesh in combinedMeshes) if (mesh) Object.Destroy(mesh); foreach (KeyValuePair<Collider, CharacterBody> pair in ignoredAllies) if (pair.Key) foreach (Collider wall in walls) if (wall) Physics.IgnoreCollision(pair.Key, wall, false); } } }
