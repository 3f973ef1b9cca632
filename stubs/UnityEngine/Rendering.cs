// Stand-in for the engine (UnityEngine): UnityEngine.Rendering enums, renderers, meshes, materials, shaders, textures, sprites (data only, no drawing)
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, PlayStation3 = 3, Null = 4, Vulkan = 21 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public partial class Renderer : Component
    {
        Material[] materials_ = new Material[0];
        internal MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => materials_.Length > 0 ? materials_[0] : null;
            set
            {
                if (materials_.Length == 0) materials_ = new[] { value };
                else { materials_ = (Material[])materials_.Clone(); materials_[0] = value; }
            }
        }

        public Material[] sharedMaterials { get => (Material[])materials_.Clone(); set => materials_ = value == null ? new Material[0] : (Material[])value.Clone(); }

        // Like the engine, the first access makes per-renderer copies of the materials.
        public Material[] materials
        {
            get
            {
                if (!instanced) for (int i = 0; i < materials_.Length; i++) if (materials_[i]) materials_[i] = new Material(materials_[i]);
                instanced = true;
                return (Material[])materials_.Clone();
            }
            set => sharedMaterials = value;
        }

        bool instanced;
        public Material material { get { Material[] m = materials; return m.Length > 0 ? m[0] : null; } set => sharedMaterial = value; }

        internal virtual Bounds localBoundsInternal => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds
        {
            get
            {
                Bounds lb = localBoundsInternal;
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                Vector3 e = lb.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(lb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = block ?? new MaterialPropertyBlock(); block.CopyFrom(properties); }
    }

    public partial class MeshRenderer : Renderer
    {
        internal override Bounds localBoundsInternal { get { MeshFilter f = GetComponent<MeshFilter>(); return f && f.sharedMesh ? f.sharedMesh.bounds : base.localBoundsInternal; } }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        Bounds? localBounds_;
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get => localBounds_ ?? (sharedMesh ? sharedMesh.bounds : default); set => localBounds_ = value; }
        internal override Bounds localBoundsInternal => localBounds;
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public float widthMultiplier { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] p) { positions = (Vector3[])p.Clone(); }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Reading mesh returns the shared mesh object itself in this stub, so edits reach every
        /// filter that shares it; Unity instead makes and assigns a per-filter copy of the mesh on
        /// first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public partial struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
        public int subMeshIndex { get; set; }
    }

    public partial class Mesh : Object
    {
        Vector3[] vertices_ = new Vector3[0];
        List<int[]> triangles_ = new List<int[]> { new int[0] };

        public Vector3[] vertices { get => (Vector3[])vertices_.Clone(); set { vertices_ = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true in this stub; in Unity a mesh imported without read/write access reports
        /// false.
        /// </summary>
        public bool isReadable => true;
        public IndexFormat indexFormat { get; set; }

        public int[] triangles
        {
            get { var all = new List<int>(); foreach (int[] t in triangles_) all.AddRange(t); return all.ToArray(); }
            set { triangles_ = new List<int[]> { (int[])value.Clone() }; }
        }

        public int subMeshCount
        {
            get => triangles_.Count;
            set { while (triangles_.Count < value) triangles_.Add(new int[0]); if (value >= 0 && triangles_.Count > value) triangles_.RemoveRange(value, triangles_.Count - value); }
        }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public int[] GetTriangles(int submesh) => (int[])triangles_[submesh].Clone();
        public void SetTriangles(List<int> t, int submesh) => SetTriangles(t.ToArray(), submesh, true);
        public void SetTriangles(int[] t, int submesh) => SetTriangles(t, submesh, true);

        public void SetTriangles(int[] t, int submesh, bool calculateBounds)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            triangles_[submesh] = (int[])t.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (vertices_.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices_[0], Vector3.zero);
            foreach (Vector3 v in vertices_) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices_.Length];
            foreach (int[] tris in triangles_)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(vertices_[tris[i + 1]] - vertices_[tris[i]], vertices_[tris[i + 2]] - vertices_[tris[i]]);
                    n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                if (!ci.mesh) continue;
                int offset = verts.Count;
                foreach (Vector3 v in ci.mesh.vertices_) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                int[] t = ci.mesh.GetTriangles(Math.Min(ci.subMeshIndex, ci.mesh.subMeshCount - 1));
                for (int i = 0; i < t.Length; i++) t[i] += offset;
                if (mergeSubMeshes) merged.AddRange(t); else subs.Add(t);
            }
            vertices_ = verts.ToArray();
            triangles_ = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subs;
            RecalculateBounds();
        }

        // Stand-in helper: an axis-aligned box mesh (8 vertices, 12 triangles) centred on `center`.
        public static Mesh CreateBox(Vector3 size, Vector3 center = default, string name = "Box")
        {
            var m = new Mesh { name = name };
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            m.vertices = v;
            m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            m.RecalculateNormals();
            return m;
        }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly List<string> idNames = new List<string>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name, even one no shader has, gets a shader here, created and cached on
            // first lookup; Unity returns null when no shader of that name is found.
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { ids[name] = id = idNames.Count; idNames.Add(name); }
            return id;
        }

        /// <summary>
        /// Every shader reports the geometry queue value 2000 here, whereas in Unity the value
        /// comes from the shader's own queue setting.
        /// </summary>
        public int renderQueue => 2000;
    }

    public partial class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();
        Dictionary<string, string> tags = new Dictionary<string, string>();
        int renderQueue_ = -1;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get => renderQueue_ >= 0 ? renderQueue_ : shader ? shader.renderQueue : 2000; set => renderQueue_ = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        // Any shader stand-in has every property.
        public bool HasProperty(string name) => true;
        public bool HasProperty(int id) => true;

        T Get<T>(string n, T fallback) => props.TryGetValue(n, out object v) && v is T t ? t : fallback;
        static string N(int id) => Shader.idNames[id];

        public void SetColor(string n, Color c) => props[n] = c;
        public void SetColor(int id, Color c) => SetColor(N(id), c);
        public Color GetColor(string n) => Get(n, n == "_Color" ? Color.white : default(Color));
        public Color GetColor(int id) => GetColor(N(id));
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(N(id), v);
        public float GetFloat(string n) => props.TryGetValue(n, out object v) ? Convert.ToSingle(v) : 0f;
        public float GetFloat(int id) => GetFloat(N(id));
        public void SetInt(string n, int v) => props[n] = (float)v;
        public void SetInt(int id, int v) => SetInt(N(id), v);
        public void SetTexture(string n, Texture t) => props[n] = t;
        public void SetTexture(int id, Texture t) => SetTexture(N(id), t);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(N(id));
        public void SetTextureScale(string n, Vector2 v) => props[n + "_ST_scale"] = v;
        public Vector2 GetTextureScale(string n) => Get(n + "_ST_scale", Vector2.one);
        public void SetTextureOffset(string n, Vector2 v) => props[n + "_ST_offset"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST_offset", Vector2.zero);
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;

        public void CopyPropertiesFromMaterial(Material m)
        {
            props = new Dictionary<string, object>(m.props);
            keywords = new HashSet<string>(m.keywords);
            tags = new Dictionary<string, string>(m.tags);
            renderQueue_ = m.renderQueue_;
        }

        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m.CopyPropertiesFromMaterial(this);
            return m;
        }
    }

    public partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void Clear() => values.Clear();
        public void SetColor(int id, Color c) => values[id] = c;
        public Color GetColor(int id) => values.TryGetValue(id, out object v) && v is Color c ? c : default;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }

    public partial class Texture : Object
    {
        internal int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public partial class Texture2D : Texture
    {
        Color[] pixels;
        static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            w = width;
            h = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }
        public static Texture2D whiteTexture => white ?? (white = Filled("white", Color.white));

        static Texture2D Filled(string name, Color c)
        {
            var t = new Texture2D(4, 4) { name = name };
            var px = new Color[16];
            for (int i = 0; i < px.Length; i++) px[i] = c;
            t.SetPixels(px);
            return t;
        }

        Color[] Pixels => pixels != null && pixels.Length == w * h ? pixels : (pixels = new Color[w * h]);
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public void SetPixels(Color[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, w * h)); }
        public void Apply() { }
        /// <summary>
        /// Does nothing in this stub, so the texture's pixels stay as they were; Unity copies the
        /// given region of the active render target into the texture at the destination offset.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public bool Reinitialize(int width, int height) { w = width; h = height; pixels = null; return true; }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Each call builds a fresh texture, and the format and read/write arguments are ignored;
        /// Unity hands out textures from a pool and reuses those given back through
        /// ReleaseTemporary, which here discards nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
            => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static partial class Graphics
    {
        /// <summary>
        /// Leaves dest untouched in this stub; Unity renders source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static partial class SystemInfo
    {
        // A device is reported (as on a player's machine) so effect materials are built; nothing is drawn.
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Direct3D11;
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public static partial class ImageConversion
    {
        // Reads the size from a PNG's IHDR chunk (no pixel decoding); false for anything else.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (tex == null || data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != sig[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            int height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            if (width <= 0 || height <= 0) return false;
            tex.Reinitialize(width, height);
            return true;
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
    }

    public enum GradientMode { Blend, Fixed }

    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public partial class Gradient
    {
        GradientColorKey[] colorKeys_ = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alphaKeys_ = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])colorKeys_.Clone(); set => colorKeys_ = (GradientColorKey[])value.Clone(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])alphaKeys_.Clone(); set => alphaKeys_ = (GradientAlphaKey[])value.Clone(); }
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Sample(colorKeys_, k => k.time, k => k.color, time, Color.LerpUnclamped);
            c.a = Sample(alphaKeys_, k => k.time, k => k.alpha, time, Mathf.LerpUnclamped);
            return c;
        }

        T Sample<K, T>(K[] keys, Func<K, float> at, Func<K, T> val, float t, Func<T, T, float, T> lerp)
        {
            K[] sorted = (K[])keys.Clone();
            Array.Sort(sorted, (a, b) => at(a).CompareTo(at(b)));
            if (t <= at(sorted[0])) return val(sorted[0]);
            for (int i = 1; i < sorted.Length; i++)
                if (t <= at(sorted[i]))
                    return mode == GradientMode.Fixed ? val(sorted[i]) : lerp(val(sorted[i - 1]), val(sorted[i]), (t - at(sorted[i - 1])) / Math.Max(1e-6f, at(sorted[i]) - at(sorted[i - 1])));
            return val(sorted[sorted.Length - 1]);
        }
    }
}
