// Stand-in for the engine (UnityEngine): AssetBundle, read from a plain-text manifest instead of a binary bundle
//
// Manifest format (one declaration a line; a line starting with '#' is a comment; tokens are split on
// spaces, "double quotes" group a token; names must be declared above the lines that use them):
//   texture NAME W H                      a blank Texture2D of W x H
//   sprite NAME W H                       a blank Texture2D NAME and a Sprite NAME covering it
//   shader NAME                           Shader.Find(NAME)
//   material NAME SHADER [PROP=VALUE ...] a Material on Shader.Find(SHADER); VALUE: r,g,b,a colour, a number,
//                                         or a texture name
//   mesh NAME box SX SY SZ [CX CY CZ]     a box mesh (8 vertices) of that size and centre
//   clip NAME LENGTH                      an AnimationClip of LENGTH seconds
//   controller NAME CLIP ...              a RuntimeAnimatorController holding those clips
//   prefab NAME                           a GameObject prefab, built from the more-indented lines below it:
//     child NAME                          a child object (NAME is the rest of the line); its own lines are
//                                         indented deeper than this line
//     layer N | active false | position X Y Z | rotation X Y Z (Euler degrees) | scale X Y Z
//     + TYPE [MEMBER=VALUE ...]           adds a component, TYPE a simple or full type name found by reflection
//                                         over the loaded assemblies; sets fields or properties (any access).
//                                         VALUE: a number, true/false, an enum name, x,y,z (vectors, Euler for
//                                         rotations), r,g,b,a (colours), an asset name, @path (an object of this
//                                         prefab by path from its root, "@" the root itself; for a component
//                                         member, that object's component), a;b;c for arrays and lists.
//     pair NAME @path                     a ChildLocator entry: appended to this object's ChildLocator
//                                         `transformPairs` (fields `name`, `transform`)
// References (@path) and pairs are set once the whole prefab is built. Loaded GameObjects are prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        // Each call reads the file again and gives a new bundle (the engine would refuse a second load).
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            bundle.Parse(File.ReadAllLines(path), path);
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type)
        {
            foreach (Object a in assets)
                if (a.name == name && type.IsInstanceOfType(a)) return a;
            if (typeof(Component).IsAssignableFrom(type))
                foreach (Object a in assets)
                    if (a.name == name && a is GameObject go) return go.GetComponent(type);
            return null;
        }

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        T Find<T>(string n) where T : Object => (T)Parse(n, typeof(T), null);

        void Parse(string[] lines, string path)
        {
            var stack = new Stack<(int indent, GameObject go)>();
            var deferred = new List<Action>();
            GameObject root = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string trimmed = lines[i].Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                int indent = lines[i].Length - lines[i].TrimStart().Length;
                try
                {
                    List<string> tok = Tokenize(trimmed);
                    string rest = trimmed.Substring(tok[0].Length).Trim();
                    if (indent == 0)
                    {
                        Finish(deferred);
                        stack.Clear();
                        root = TopLevel(tok, rest);
                        if (root != null) stack.Push((0, root));
                        continue;
                    }
                    if (root == null) throw new FormatException("indented line outside a prefab");
                    while (stack.Count > 1 && stack.Peek().indent >= indent) stack.Pop();
                    GameObject current = stack.Peek().go;
                    if (tok[0] == "child")
                    {
                        var child = new GameObject(rest);
                        child.transform.SetParent(current.transform, false);
                        stack.Push((indent, child));
                    }
                    else PrefabLine(tok, current, root, deferred);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException || e is InvalidCastException)
                {
                    Debug.LogError("Asset bundle manifest " + Path.GetFileName(path) + " line " + (i + 1) + ": " + e.Message);
                }
            }
            Finish(deferred);
        }

        static void Finish(List<Action> deferred)
        {
            foreach (Action a in deferred) a();
            deferred.Clear();
        }

        GameObject TopLevel(List<string> t, string rest)
        {
            Object asset;
            switch (t[0])
            {
                case "texture":
                    asset = new Texture2D(Int(t[2]), Int(t[3])) { name = t[1] };
                    break;
                case "sprite":
                    var tex = new Texture2D(Int(t[2]), Int(t[3])) { name = t[1] };
                    assets.Add(tex);
                    asset = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    asset.name = t[1];
                    break;
                case "shader":
                    asset = Shader.Find(t[1]);
                    break;
                case "material":
                    var m = new Material(Shader.Find(t[2])) { name = t[1] };
                    foreach (string kv in t.Skip(3))
                    {
                        string[] p = kv.Split(new[] { '=' }, 2);
                        if (p[1].Contains(",")) m.SetColor(p[0], (Color)Parse(p[1], typeof(Color), null));
                        else if (float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) m.SetFloat(p[0], f);
                        else m.SetTexture(p[0], Find<Texture>(p[1]));
                    }
                    asset = m;
                    break;
                case "mesh":
                    var size = new Vector3(Float(t[3]), Float(t[4]), Float(t[5]));
                    Vector3 center = t.Count >= 9 ? new Vector3(Float(t[6]), Float(t[7]), Float(t[8])) : Vector3.zero;
                    asset = Mesh.CreateBox(size, center, t[1]);
                    break;
                case "clip":
                    asset = new AnimationClip { name = t[1], length = Float(t[2]) };
                    break;
                case "controller":
                    var rc = new RuntimeAnimatorController { name = t[1] };
                    foreach (string c in t.Skip(2)) rc.clips.Add(Find<AnimationClip>(c));
                    asset = rc;
                    break;
                case "prefab":
                    var go = new GameObject(rest);
                    go.MarkAsPrefab();
                    assets.Add(go);
                    return go;
                default:
                    throw new FormatException("unknown declaration '" + t[0] + "'");
            }
            assets.Add(asset);
            return null;
        }

        void PrefabLine(List<string> t, GameObject go, GameObject root, List<Action> deferred)
        {
            switch (t[0])
            {
                case "layer": go.layer = Int(t[1]); break;
                case "active": go.SetActive(bool.Parse(t[1])); break;
                case "position": go.transform.localPosition = new Vector3(Float(t[1]), Float(t[2]), Float(t[3])); break;
                case "rotation": go.transform.localRotation = Quaternion.Euler(Float(t[1]), Float(t[2]), Float(t[3])); break;
                case "scale": go.transform.localScale = new Vector3(Float(t[1]), Float(t[2]), Float(t[3])); break;
                case "pair": deferred.Add(() => AddPair(go, t[1], (Transform)Parse(t[2], typeof(Transform), root))); break;
                case "+":
                    Type type = FindType(t[1]);
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    foreach (string kv in t.Skip(2))
                    {
                        string[] p = kv.Split(new[] { '=' }, 2);
                        MemberInfo member = FindMember(type, p[0]) ?? throw new FormatException(type.Name + " has no member '" + p[0] + "'");
                        Type mt = member is FieldInfo fi ? fi.FieldType : ((PropertyInfo)member).PropertyType;
                        Action set = () => SetMember(member, c, Parse(p[1], mt, root));
                        if (p[1].Contains("@")) deferred.Add(set); else set();
                    }
                    break;
                default: throw new FormatException("unknown prefab line '" + t[0] + "'");
            }
        }

        static void AddPair(GameObject go, string pairName, Transform target)
        {
            Component locator = go.GetComponent(FindType("ChildLocator"));
            if (locator == null) throw new FormatException("pair without a ChildLocator on " + go.name);
            var field = (FieldInfo)FindMember(locator.GetType(), "transformPairs");
            var old = (Array)field.GetValue(locator) ?? Array.CreateInstance(field.FieldType.GetElementType(), 0);
            Type et = field.FieldType.GetElementType();
            var pairs = Array.CreateInstance(et, old.Length + 1);
            Array.Copy(old, pairs, old.Length);
            object pair = Activator.CreateInstance(et);
            SetMember(FindMember(et, "name"), pair, pairName);
            SetMember(FindMember(et, "transform"), pair, target);
            pairs.SetValue(pair, old.Length);
            field.SetValue(locator, pairs);
        }

        static MemberInfo FindMember(Type type, string n)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo m = (MemberInfo)t.GetField(n, flags) ?? t.GetProperty(n, flags);
                if (m != null) return m;
            }
            return null;
        }

        static void SetMember(MemberInfo m, object target, object value)
        {
            if (m is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)m).SetValue(target, value);
        }

        object Parse(string v, Type t, GameObject root)
        {
            if (v == "null") return null;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                string[] parts = v.Split(';');
                var arr = Array.CreateInstance(et, parts.Length);
                for (int i = 0; i < parts.Length; i++) arr.SetValue(Parse(parts[i], et, root), i);
                return t.IsArray ? arr : Activator.CreateInstance(t, arr);
            }
            if (v.StartsWith("@"))
            {
                Transform tr = v.Length == 1 ? root.transform : root.transform.Find(v.Substring(1));
                if (tr == null) throw new FormatException("no object at path " + v);
                if (t == typeof(GameObject)) return tr.gameObject;
                if (t.IsAssignableFrom(typeof(Transform))) return tr;
                return tr.GetComponent(t) ?? throw new FormatException("no " + t.Name + " at " + v);
            }
            if (t == typeof(string)) return v;
            if (t.IsEnum) return Enum.Parse(t, v.Replace(';', ','), true);
            if (t.IsPrimitive) return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            float[] n = t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color) || t == typeof(Quaternion)
                ? v.Split(',').Select(Float).ToArray() : null;
            if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
            if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
            if (t == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
            if (t == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
            if (typeof(Object).IsAssignableFrom(t)) return LoadAsset(v, t) ?? throw new FormatException("no " + t.Name + " named '" + v + "' declared above");
            throw new FormatException("cannot read a " + t.Name + " from '" + v + "'");
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        // Component types by simple or full name; a type of the stand-in assembly wins over others of the same name.
        static Type FindType(string n)
        {
            if (types.TryGetValue(n, out Type found)) return found;
            var matches = new List<Type>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                matches.AddRange(all.Where(x => (x.FullName == n || x.Name == n) && typeof(Component).IsAssignableFrom(x)));
            }
            found = matches.OrderBy(x => x.Assembly == typeof(AssetBundle).Assembly ? 0 : 1).FirstOrDefault()
                ?? throw new FormatException("no component type named " + n);
            return types[n] = found;
        }

        static List<string> Tokenize(string s)
        {
            var list = new List<string>();
            var cur = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (char ch in s)
            {
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (ch == ' ' && !quoted) { if (any) list.Add(cur.ToString()); cur.Clear(); any = false; }
                else { cur.Append(ch); any = true; }
            }
            if (any) list.Add(cur.ToString());
            return list;
        }

        static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
