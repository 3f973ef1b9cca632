/*
 * Spawns short-lived glowing line effects and removes them on its own: a charge effect that
 * follows a body, a shield bash fan, and a landing ring that grows outward. Every instance is made
 * through Create, which returns nothing when GetEnergyMaterial cannot build the shared material,
 * so Line can always assign it. Each effect is a root object with LineRenderer children in local
 * space. LateUpdate moves the root onto the followed body, then either animates the wind streams
 * or fades the bash lines over their lifetime. A charge effect destroys itself once its body is
 * gone, and a bash or landing effect destroys itself when its lifetime runs out.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace SpartanMod.Survivors.Spartan.Components
{
    public class ShieldAttackVisual : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and built once, lazily, in GetEnergyMaterial.
        /// </summary>
        static Material material;
        readonly List<LineRenderer> lines = new List<LineRenderer>();
        CharacterBody followBody;
        Quaternion orientation;
        bool bash, landing;
        float age, lifetime;
        LineRenderer sweep;
        bool charge;
        /// <summary>
        /// This buffer is reused for every stream. Its length must match the 18 positions each
        /// charge line is created with, because SetPositions writes the whole array.
        /// </summary>
        readonly Vector3[] windPoints = new Vector3[18];

        /// <summary>
        /// Returns null when no material can be made. Only the position follows the body later; the
        /// rotation stays as it was at creation.
        /// </summary>
        public static ShieldAttackVisual CreateCharge(CharacterBody body, Vector3 direction)
        {
            var visual = Create(body.corePosition, Quaternion.LookRotation(direction, Vector3.up));
            if (!visual) return null;
            visual.followBody = body; visual.charge = true;
            for (var i = 0; i < 12; i++)
            {
                var line = visual.Line(new Vector3[18], 0.085f);
                line.widthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(.25f, 1f), new Keyframe(.65f, .6f), new Keyframe(1f, 0f));
            }
            visual.UpdateWind();
            return visual;
        }

        void UpdateWind()
        {
            // Fades the streams in over the first .06 s. At age .03 the input is .5, so the
            // intensity is .5.
            var intensity = Mathf.SmoothStep(0f, 1f, age / .06f);
            for (var streamIndex = 0; streamIndex < lines.Count; streamIndex++)
            {
                // The seed spreads the streams evenly around the circle, 30° apart for 12 streams.
                // The phase offset staggers their cycles, and each cycle repeats every 1/3.5 ≈ .29
                // s.
                var seed = streamIndex * Mathf.PI * 2f / lines.Count;
                var phase = Mathf.Repeat(age * 3.5f + streamIndex * .381966f, 1f);
                // Alpha is zero at phase 0 and at phase 1, so the wrap-around cannot be seen. It
                // peaks at .48 at phase .5.
                var alpha = Mathf.Sin(phase * Mathf.PI) * intensity * .48f;
                for (var pointIndex = 0; pointIndex < windPoints.Length; pointIndex++)
                {
                    var fraction = pointIndex / (float)(windPoints.Length - 1);
                    var trail = phase * 2.5f + fraction * 2.2f;
                    // The radius widens from .65 towards 1.45 along the stream while z runs
                    // backwards. At phase 0 the first point is at radius .65 and z 1.6, and the
                    // last point is at trail 2.2, radius about 1.36 and z -.6.
                    var radius = .65f + .8f * (1f - Mathf.Exp(-trail));
                    var angle = seed + trail * .12f;
                    windPoints[pointIndex] = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius * .8f, 1.6f - trail);
                }
                lines[streamIndex].SetPositions(windPoints);
                // The gradient is rebuilt for each stream every frame so it carries the current
                // alpha.
                var gradient = new Gradient();
                gradient.SetKeys(new[] { new GradientColorKey(new Color(1f, .91f, .65f), 0f), new GradientColorKey(new Color(1f, .98f, .88f), 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(alpha, .25f), new GradientAlphaKey(alpha * .6f, .65f), new GradientAlphaKey(0f, 1f) });
                lines[streamIndex].colorGradient = gradient;
            }
        }

        public static void CreateBash(Vector3 origin, Quaternion rotation, float duration)
        {
            var visual = Create(origin, rotation);
            if (!visual) return;
            // Lays out a 200° fan of radius 8: a main arc, thinner arcs at heights ±3, and spokes
            // and upright rim posts at both edges. The sweep line starts at -100°, and LateUpdate
            // moves its end point to +100°.
            visual.bash = true; visual.lifetime = Mathf.Clamp(duration, .08f, .3f);
            visual.Arc(8f, 0f, 100f, .11f, false);
            visual.Arc(8f, 3f, 100f, .045f, false);
            visual.Arc(8f, -3f, 100f, .045f, false);
            foreach (var side in new[] { -100f, 100f })
            {
                var rim = Point(8f, side, 0f);
                visual.Line(new[] { Vector3.zero, rim }, .045f);
                visual.Line(new[] { rim + Vector3.down * 3f, rim + Vector3.up * 3f }, .045f);
            }
            visual.sweep = visual.Line(new[] { Vector3.zero, Point(8f, -100f, 0f) }, .18f);
        }

        public static void CreateLanding(Vector3 origin, float radius, float duration)
        {
            var visual = Create(origin, Quaternion.identity);
            if (!visual) return;
            // A half angle of 180 closes the arc into a full ring. Unlike the bash, the duration
            // is not clamped here.
            visual.bash = true; visual.landing = true; visual.lifetime = duration;
            visual.Arc(Mathf.Max(.1f, radius), 0f, 180f, .085f, false);
        }

        // Returns null when no graphics device is available.
        internal static Material GetEnergyMaterial()
        {
            // With no graphics device nothing is built, so Create makes no effect.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return null;
            if (!material)
            {
                var shader = Shader.Find("Hopoo Games/FX/Cloud Remap");
                if (!shader) shader = Shader.Find("Sprites/Default");
                if (!shader) return null;
                material = new Material(shader);
                material.SetTexture("_MainTex", Texture2D.whiteTexture);
                // This block runs only with a shader that has _TintColor. It sets alpha blending
                // and turns culling off, so the lines show from both sides.
                if (material.HasProperty("_TintColor"))
                {
                    material.SetColor("_TintColor", Color.white);
                    material.EnableKeyword("DISABLEREMAP");
                    material.EnableKeyword("VERTEXCOLOR");
                    material.SetFloat("_AlphaBoost", 1f); material.SetFloat("_AlphaBias", 0f);
                    material.SetFloat("_Boost", 1f); material.SetFloat("_InvFade", 0f);
                    material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha); material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_Cull", (int)CullMode.Off); material.SetInt("_ZTest", (int)CompareFunction.LessEqual);
                }
                // With no depth writes and the transparent queue, lines that overlap blend
                // together instead of hiding each other.
                if (material.HasProperty("_ZWrite")) material.SetInt("_ZWrite", 0);
                material.renderQueue = (int)RenderQueue.Transparent;
            }
            return material;
        }

        static ShieldAttackVisual Create(Vector3 origin, Quaternion rotation)
        {
            if (!GetEnergyMaterial()) return null;
            var go = new GameObject("SpartanShieldAttackVisual"); go.layer = LayerIndex.defaultLayer.intVal;
            go.transform.SetPositionAndRotation(origin, rotation);
            // The rotation is stored so LateUpdate can keep applying it while following a body.
            var visual = go.AddComponent<ShieldAttackVisual>(); visual.orientation = rotation;
            return visual;
        }

        /// <summary>
        /// Angles are measured from local +Z towards +X, so Point(8, 90, 0) gives (8, 0, 0).
        /// </summary>
        static Vector3 Point(float radius, float degrees, float height)
        {
            var angle = degrees * Mathf.Deg2Rad;
            return new Vector3(Mathf.Sin(angle) * radius, height, Mathf.Cos(angle) * radius);
        }

        void Arc(float radius, float height, float halfAngle, float width, bool vertical)
        {
            // Places 49 evenly spaced points from -halfAngle to +halfAngle, a step of about 4.17°
            // for a half angle of 100. The vertical option moves the sideways offset into y.
            var points = new Vector3[49];
            for (var i = 0; i <= 48; i++)
            {
                var point = Point(radius, Mathf.Lerp(-halfAngle, halfAngle, i / 48f), height);
                points[i] = vertical ? new Vector3(0f, point.x, point.z) : point;
            }
            Line(points, width);
        }

        /// <summary>
        /// Relies on the material already being set by Create. Every line goes into the list that
        /// the wind animation and the bash fade work through.
        /// </summary>
        LineRenderer Line(Vector3[] points, float width)
        {
            var go = new GameObject("ShieldEnergyArc"); go.layer = LayerIndex.defaultLayer.intVal;
            go.transform.SetParent(transform, false);
            var line = go.AddComponent<LineRenderer>();
            line.sharedMaterial = material; line.useWorldSpace = false;
            line.positionCount = points.Length; line.SetPositions(points);
            line.widthMultiplier = width; line.numCapVertices = 3;
            line.shadowCastingMode = ShadowCastingMode.Off; line.receiveShadows = false;
            line.startColor = line.endColor = new Color(1f, .72f, .22f, .6f);
            lines.Add(line);
            return line;
        }

        void LateUpdate()
        {
            age += Time.deltaTime;
            // A charge effect with no live body destroys itself here. Bash effects never set
            // followBody, so they carry on.
            if (followBody) transform.SetPositionAndRotation(followBody.corePosition, orientation);
            else if (!bash) { Destroy(gameObject); return; }
            if (charge) UpdateWind();
            else if (bash)
            {
                // Example: with a lifetime of .2 and an age of .1, the progress is .5. The ring
                // scale is then .56, the sweep points straight ahead, and the alpha is .325.
                var progress = Mathf.Clamp01(age / lifetime);
                if (landing) transform.localScale = Vector3.one * Mathf.Lerp(.12f, 1f, progress);
                if (sweep) sweep.SetPosition(1, Point(8f, Mathf.Lerp(-100f, 100f, progress), 0f));
                foreach (var line in lines) line.startColor = line.endColor = new Color(1f, .72f, .22f, (1f - progress) * .65f);
                if (progress >= 1f) Destroy(gameObject);
            }
        }
    }
}
