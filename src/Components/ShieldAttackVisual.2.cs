/*
 * Draws short-lived energy effects for shield attacks as LineRenderers in the local space of one
 * root object: a ring of swirling streaks following the body during a charge, a bash fan of arcs
 * with a sweeping line, and an expanding landing ring. Each factory goes through Create, which
 * returns null when no material can be made, then adds lines and sets the flags LateUpdate reads.
 * Charge visuals rebuild their streaks every frame and are destroyed when the followed body is
 * gone; bash and landing visuals fade over their lifetime and then destroy themselves. All lines
 * share one static material.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace SpartanMod.Survivors.Spartan.Components {
    public class ShieldAttackVisual : MonoBehaviour {
        static Material material;
        readonly List<LineRenderer> lines = new List<LineRenderer>();
        readonly Vector3[] windPoints = new Vector3[18];
        CharacterBody followBody;
        Quaternion orientation;
        bool bash;
        bool landing;
        float age;
        float lifetime;
        LineRenderer sweep;
        bool charge;

        public static ShieldAttackVisual CreateCharge(CharacterBody body, Vector3 direction) {
            var visual = Create(body.corePosition, Quaternion.LookRotation(direction, Vector3.up));
            if (!visual) return null;
            visual.followBody = body;
            visual.charge = true;
            // Adds 12 empty 18-point lines for UpdateWind to fill; the width curve is zero at both
            // ends and peaks a quarter of the way along.
            for (var i = 0; i < 12; i++) {
                var line = visual.Line(new Vector3[18], .085f);
                line.widthCurve = new AnimationCurve(
                    new Keyframe(0f, 0f), new Keyframe(.25f, 1f), new Keyframe(.65f, .6f), new Keyframe(1f, 0f)
                );
            }
            visual.UpdateWind();
            return visual;
        }

        void UpdateWind() {
            // Fades the whole effect in over its first 0.06 seconds.
            var open = Mathf.SmoothStep(0f, 1f, age / .06f);
            for (var i = 0; i < lines.Count; i++) {
                var angle = i * Mathf.PI * 2f / lines.Count;
                var head = Mathf.Repeat(age * 3.5f + i * .381966f, 1f);
                var alpha = Mathf.Sin(head * Mathf.PI) * open * .48f;
                for (var p = 0; p < windPoints.Length; p++) {
                    var u = p / (float)(windPoints.Length - 1);
                    var distance = head * 2.5f + u * 2.2f;
                    var radius = .65f + .8f * (1f - Mathf.Exp(-distance));
                    var twist = angle + distance * .12f;
                    windPoints[p] = new Vector3(Mathf.Cos(twist) * radius, Mathf.Sin(twist) * radius * .8f, 1.6f - distance);
                }
                lines[i].SetPositions(windPoints);
                var gradient = new Gradient();
                gradient.SetKeys(
                    new[] { new GradientColorKey(new Color(1f, .91f, .65f), 0f), new GradientColorKey(new Color(1f, .98f, .88f), 1f) },
                    new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(alpha, .25f), new GradientAlphaKey(alpha * .6f, .65f), new GradientAlphaKey(0f, 1f) }
                );
                lines[i].colorGradient = gradient;
            }
        }

        public static void CreateBash(Vector3 origin, Quaternion rotation, float duration) {
            var visual = Create(origin, rotation);
            if (!visual) return;
            visual.bash = true;
            // Lifetime is held between 0.08 and 0.3 seconds, so a duration of 0.5 gives 0.3.
            visual.lifetime = Mathf.Clamp(duration, .08f, .3f);
            // Three radius-8 arcs from -100 to 100 degrees at heights 0 and plus or minus 3, then
            // a spoke and a 6-unit upright at each end.
            visual.Arc(8f, 0f, 100f, .11f, false);
            visual.Arc(8f, 3f, 100f, .045f, false);
            visual.Arc(8f, -3f, 100f, .045f, false);
            foreach (var side in new[] { -100f, 100f }) {
                var end = Point(8f, side, 0f);
                visual.Line(new[] { Vector3.zero, end }, .045f);
                visual.Line(new[] { end + Vector3.down * 3f, end + Vector3.up * 3f }, .045f);
            }
            // The sweep starts at the -100 degree end; LateUpdate swings its far point to +100
            // degrees over the lifetime.
            visual.sweep = visual.Line(new[] { Vector3.zero, Point(8f, -100f, 0f) }, .18f);
        }

        public static void CreateLanding(Vector3 origin, float radius, float duration) {
            var visual = Create(origin, Quaternion.identity);
            if (!visual) return;
            visual.bash = true;
            visual.landing = true;
            visual.lifetime = duration;
            // A half angle of 180 degrees closes the arc into a full ring, with a radius of at
            // least 0.1.
            visual.Arc(Mathf.Max(.1f, radius), 0f, 180f, .085f, false);
        }
        internal static Material GetEnergyMaterial() {
            // With no graphics device no material is made, so Create returns null and nothing is
            // drawn.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return null;
            if (!material) {
                // Built once and reused; Sprites/Default is the fallback, and the tint, keyword
                // and blend settings apply only when the shader has _TintColor.
                var shader = Shader.Find("Hopoo Games/FX/Cloud Remap") ?? Shader.Find("Sprites/Default");
                if (!shader) return null;
                material = new Material(shader);
                material.SetTexture("_MainTex", Texture2D.whiteTexture);
                if (material.HasProperty("_TintColor")) {
                    material.SetColor("_TintColor", Color.white);
                    material.EnableKeyword("DISABLEREMAP");
                    material.EnableKeyword("VERTEXCOLOR");
                    material.SetFloat("_AlphaBoost", 1f);
                    material.SetFloat("_AlphaBias", 0f);
                    material.SetFloat("_Boost", 1f);
                    material.SetFloat("_InvFade", 0f);
                    material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                    material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_Cull", (int)CullMode.Off);
                    material.SetInt("_ZTest", (int)CompareFunction.LessEqual);
                }
                if (material.HasProperty("_ZWrite")) material.SetInt("_ZWrite", 0);
                material.renderQueue = (int)RenderQueue.Transparent;
            }
            return material;
        }

        static ShieldAttackVisual Create(Vector3 origin, Quaternion rotation) {
            if (!GetEnergyMaterial()) return null;
            var root = new GameObject("SpartanShieldAttackVisual") { layer = LayerIndex.defaultLayer.intVal };
            root.transform.SetPositionAndRotation(origin, rotation);
            var visual = root.AddComponent<ShieldAttackVisual>();
            visual.orientation = rotation;
            return visual;
        }

        /// <summary>
        /// Degrees run from local +Z toward +X: 0 points forward, and -100 at radius 8 gives about
        /// (-7.88, 0, -1.39), slightly behind the origin.
        /// </summary>
        static Vector3 Point(float radius, float degrees, float height) {
            var angle = degrees * Mathf.Deg2Rad;
            return new Vector3(Mathf.Sin(angle) * radius, height, Mathf.Cos(angle) * radius);
        }

        void Arc(float radius, float height, float halfAngle, float width, bool vertical) {
            var points = new Vector3[49];
            for (var i = 0; i <= 48; i++) {
                var point = Point(radius, Mathf.Lerp(-halfAngle, halfAngle, i / 48f), height);
                points[i] = vertical ? new Vector3(0f, point.x, point.z) : point;
            }
            Line(points, width);
        }

        LineRenderer Line(Vector3[] points, float width) {
            var obj = new GameObject("ShieldEnergyArc") { layer = LayerIndex.defaultLayer.intVal };
            obj.transform.SetParent(transform, false);
            var line = obj.AddComponent<LineRenderer>();
            line.sharedMaterial = material;
            line.useWorldSpace = false;
            line.positionCount = points.Length;
            line.SetPositions(points);
            line.widthMultiplier = width;
            line.numCapVertices = 3;
            line.shadowCastingMode = ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.startColor = line.endColor = new Color(1f, .72f, .22f, .6f);
            lines.Add(line);
            return line;
        }

        void LateUpdate() {
            age += Time.deltaTime;
            // A followed visual is moved to the body's core each frame with its creation rotation;
            // a non-bash visual that has lost its body is destroyed.
            if (followBody) transform.SetPositionAndRotation(followBody.corePosition, orientation);
            else if (!bash) {
                Destroy(gameObject);
                return;
            }
            if (charge) {
                UpdateWind();
                return;
            }
            if (!bash) return;
            // Elapsed fraction of the lifetime, clamped to 0..1; it drives the landing scale from
            // 0.12 to 1, the sweep angle and an alpha fading from 0.65 to 0, with destruction at
            // 1.
            var amount = Mathf.Clamp01(age / lifetime);
            if (landing) transform.localScale = Vector3.one * Mathf.Lerp(.12f, 1f, amount);
            if (sweep) sweep.SetPosition(1, Point(8f, Mathf.Lerp(-100f, 100f, amount), 0f));
            foreach (var line in lines) line.startColor = line.endColor = new Color(1f, .72f, .22f, (1f - amount) * .65f);
            if (amount >= 1f) Destroy(gameObject);
        }
    }
}
