// Stand-in for the engine's asset reader behind Resources.Load: makes ScriptableObjects, prefabs
// (GameObject trees kept out of the scene) and blank art objects from the JSON files described in
// RESOURCES.md. Root folder: $RESOURCES_DIR, else the first "Resources" folder found walking up
// from the working folder, then from the program's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class AssetLoader
    {
        static string s_root;
        static bool s_rootFound;
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), Object> s_blanks = new Dictionary<(Type, string), Object>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static readonly JsonDocumentOptions s_options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        static string Root
        {
            get
            {
                if (!s_rootFound) { s_root = FindRoot(); s_rootFound = true; }
                return s_root;
            }
        }

        static string FindRoot()
        {
            var env = Environment.GetEnvironmentVariable("RESOURCES_DIR");
            if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
            // Only the first folder found is used; Unity merges every folder named Resources in
            // the project into one set of paths.
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (d.Name == "Resources") return d.FullName;
                    var r = Path.Combine(d.FullName, "Resources");
                    if (Directory.Exists(r)) return r;
                }
            return null;
        }

        internal static void Reset()
        {
            foreach (var o in s_cache.Values.Concat(s_blanks.Values))
                if (o is GameObject go) PlayerLoop.MarkDestroyed(go); else if (o is not null) o.m_destroyed = true;
            s_cache.Clear();
            s_blanks.Clear();
            s_rootFound = false;
        }

        internal static Object Load(string path)
        {
            string key = path.Replace('\\', '/').Trim('/');
            if (s_cache.TryGetValue(key, out var cached) && Object.Alive(cached)) return cached;
            if (Root == null) return null;
            string file = Path.Combine(Root, key + ".json");
            if (!File.Exists(file))
            {
                string raw = Path.Combine(Root, key + ".bytes");
                if (!File.Exists(raw)) return null;
                var asset = new TextAsset { bytes = File.ReadAllBytes(raw), name = key.Substring(key.LastIndexOf('/') + 1) };
                return s_cache[key] = asset;
            }
            using var doc = JsonDocument.Parse(File.ReadAllText(file), s_options);
            return Build(doc.RootElement, key, key.Substring(key.LastIndexOf('/') + 1), null);
        }

        // One asset from its JSON object: {"type": ..., "name": ..., "fields": {...}} or a prefab node.
        static Object Build(JsonElement e, string key, string defaultName, Type expected)
        {
            string typeName = Str(e, "type");
            Type t = typeName != null ? FindType(typeName) : expected;
            if (t == null) { Debug.LogError("Resources: unknown type '" + typeName + "' in " + key); return null; }
            if (t == typeof(GameObject)) return BuildPrefab(e, key, defaultName);
            if (!typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
            {
                Debug.LogError("Resources: '" + typeName + "' is not an asset type (" + key + ")");
                return null;
            }
            var obj = (Object)Cloner.Create(t);
            obj.name = Str(e, "name") ?? defaultName;
            if (key != null) s_cache[key] = obj;
            if (e.TryGetProperty("fields", out var fields)) Fill(obj, fields, null);
            Cloner.FillNulls(obj, 0);
            Cloner.AfterDeserialize(obj);
            if (obj is ScriptableObject) { PlayerLoop.CallOn(obj, PlayerLoop.Awake); PlayerLoop.CallOn(obj, PlayerLoop.OnEnable); }
            return obj;
        }

        static GameObject BuildPrefab(JsonElement e, string key, string defaultName)
        {
            var parts = new List<(Component, JsonElement)>();
            GameObject root;
            PlayerLoop.s_building++;
            try { root = BuildNode(e, null, defaultName, parts); }
            finally { PlayerLoop.s_building--; }
            PlayerLoop.Walk(root, g =>
            {
                var p = g.m_transform.m_parent;
                g.m_activeInHierarchy = g.m_activeSelf && (p is null || p.m_gameObject.m_activeInHierarchy);
            });
            if (key != null) s_cache[key] = root;
            foreach (var (c, fields) in parts) Fill(c, fields, root);
            foreach (var (c, _) in parts)
            {
                Cloner.FillNulls(c, 0);
                Cloner.AfterDeserialize(c);
            }
            return root;
        }

        static GameObject BuildNode(JsonElement e, Transform parent, string defaultName, List<(Component, JsonElement)> parts)
        {
            var comps = e.TryGetProperty("components", out var cs) ? cs.EnumerateArray().ToList() : new List<JsonElement>();
            bool rect = comps.Any(c => Str(c, "type") == "RectTransform");
            var go = new GameObject(Str(e, "name") ?? defaultName, rect ? new[] { typeof(RectTransform) } : null);
            if (e.TryGetProperty("active", out var a)) go.m_activeSelf = a.GetBoolean();
            if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("layer", out var layer)) go.layer = layer.GetInt32();
            var tr = go.m_transform;
            if (parent is not null) { tr.m_parent = parent; parent.m_children.Add(tr); }
            if (e.TryGetProperty("position", out var pos)) tr.m_localPosition = (Vector3)Read(pos, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out var rot)) tr.m_localRotation = (Quaternion)Read(rot, typeof(Quaternion), null);
            if (e.TryGetProperty("scale", out var scale)) tr.m_localScale = (Vector3)Read(scale, typeof(Vector3), null);
            var claimed = new HashSet<Component>();
            foreach (var ce in comps)
            {
                var t = FindType(Str(ce, "type") ?? "");
                if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("Resources: unknown component '" + Str(ce, "type") + "' on " + go.name); continue; }
                Component c = typeof(Transform).IsAssignableFrom(t) ? tr : null;
                if (c is null)
                    foreach (var existing in go.m_components) // one added already through [RequireComponent]
                        if (existing.GetType() == t && !claimed.Contains(existing) && !(existing is Transform)) { c = existing; break; }
                c ??= go.AddComponent(t);
                claimed.Add(c);
                parts.Add((c, ce.TryGetProperty("fields", out var f) ? f : default));
            }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) BuildNode(ch, tr, "GameObject", parts);
            return go;
        }

        static string Str(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        // Sets serialized fields (or, failing that, public settable properties) by name.
        static void Fill(object target, JsonElement fields, GameObject root)
        {
            if (fields.ValueKind != JsonValueKind.Object) return;
            var type = target.GetType();
            foreach (var p in fields.EnumerateObject())
            {
                try
                {
                    var f = Cloner.SerializedFields(type).FirstOrDefault(x => x.Name == p.Name);
                    if (f != null) { f.SetValue(target, Read(p.Value, f.FieldType, root)); continue; }
                    // Unity's serializer writes fields only, so this property fallback has no
                    // counterpart there.
                    var prop = type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
                    if (prop != null && prop.CanWrite) { prop.SetValue(target, Read(p.Value, prop.PropertyType, root)); continue; }
                    Debug.LogWarning("Resources: " + type.Name + " has no serialized field '" + p.Name + "'");
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
                {
                    Debug.LogError("Resources: bad value for " + type.Name + "." + p.Name + ": " + ex.Message);
                }
            }
        }

        static object Read(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (typeof(Object).IsAssignableFrom(t))
                return v.ValueKind == JsonValueKind.Object ? Build(v, null, Str(v, "name") ?? "", t) : ResolveRef(v.GetString(), t, root);
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(Number(v), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var et = t.GetElementType();
                var arr = Array.CreateInstance(et, v.GetArrayLength());
                int i = 0;
                foreach (var x in v.EnumerateArray()) arr.SetValue(Read(x, et, root), i++);
                return arr;
            }
            if (Cloner.IsList(t))
            {
                var et = t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in v.EnumerateArray()) list.Add(Read(x, et, root));
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                var nums = v.EnumerateArray().Select(x => x.GetDouble()).ToArray();
                if (t == typeof(Quaternion) && nums.Length == 3) return Quaternion.Euler((float)nums[0], (float)nums[1], (float)nums[2]);
                foreach (var ctor in t.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length == nums.Length && ps.All(p => p.ParameterType.IsPrimitive))
                        return ctor.Invoke(ps.Select((p, i) => Convert.ChangeType(nums[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                }
                throw new FormatException(t.Name + " can't be made from " + nums.Length + " numbers");
            }
            if (v.ValueKind == JsonValueKind.Object)
            {
                var inst = Cloner.Create(t);
                Fill(inst, v, root);
                Cloner.FillNulls(inst, 1);
                Cloner.AfterDeserialize(inst);
                return inst;
            }
            if (v.ValueKind == JsonValueKind.String && t.IsValueType) return Convert.ChangeType(v.GetString(), t, CultureInfo.InvariantCulture);
            throw new FormatException("can't read " + v.ValueKind + " as " + t.Name);
        }

        static object Number(JsonElement v)
        {
            if (v.ValueKind == JsonValueKind.String) return v.GetString();
            if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) return v.GetBoolean();
            return v.TryGetInt64(out var l) ? (object)l : v.GetDouble();
        }

        // "#a/b" names an object inside the same prefab; anything else a Resources path; with no
        // such file an art object (mesh, material, clip, ...) is made blank with that name.
        static Object ResolveRef(string s, Type t, GameObject root)
        {
            if (s.StartsWith("#"))
            {
                var tr = root is null ? null : s.Length == 1 ? root.m_transform : root.m_transform.Find(s.Substring(1));
                if (tr is null) { Debug.LogWarning("Resources: no object '" + s + "' in the prefab"); return null; }
                return AsType(tr.m_gameObject, t, s);
            }
            var asset = Load(s);
            if (asset is not null) return AsType(asset, t, s);
            if (t == typeof(GameObject) || t == typeof(Object) || t.IsAbstract || typeof(Component).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t))
            {
                Debug.LogWarning("Resources: no asset '" + s + "' for a " + t.Name);
                return null;
            }
            // Where Unity would read a reference to a missing asset as null, this stub hands back
            // one blank object per type and name while it lives.
            if (!s_blanks.TryGetValue((t, s), out var blank) || !Object.Alive(blank))
            {
                blank = (Object)Cloner.Create(t);
                blank.name = s;
                s_blanks[(t, s)] = blank;
            }
            return blank;
        }

        static Object AsType(Object o, Type t, string s)
        {
            if (t.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(t) && g.GetComponent(t) is Component c) return c;
            Debug.LogWarning("Resources: '" + s + "' is no " + t.Name);
            return null;
        }

        // A type by name: full name, then in UnityEngine, then by simple or nested name anywhere.
        internal static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out var t)) return t;
            for (int pass = 0; pass < 2 && t == null; pass++)
            {
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                t = asms.Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name)).FirstOrDefault(x => x != null);
                t ??= asms.SelectMany(Types).FirstOrDefault(x => x.Name == name || (x.FullName ?? "").Replace('+', '.') == name);
                if (t == null && pass == 0) try { Assembly.Load(new AssemblyName("Game")); } catch (Exception) { break; }
            }
            if (t != null) s_types[name] = t;
            return t;
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); }
        }
    }
}
