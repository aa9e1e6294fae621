// Stand-in for the engine's serializer as Object.Instantiate and Resources loading use it: which
// fields Unity serializes, and copying them as Unity does (serialized fields copied, plain
// serializable classes, arrays and lists deep-copied, references into the cloned tree pointed at
// the clones, everything else left at the new instance's own initial value).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // the [Serializable]/[NonSerialized] flags are what Unity reads

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10; // Unity's nesting limit for plain serializable classes
        static readonly Assembly s_engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Type[] s_core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(GameObject) };

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
            if (srcGo is null)
            {
                var copy = (Object)Create(original.GetType());
                (original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(original, copy, null, 0);
                copy.m_name = original.m_name + "(Clone)";
                AfterDeserialize(copy);
                if (copy is ScriptableObject) { PlayerLoop.CallOn(copy, PlayerLoop.Awake); PlayerLoop.CallOn(copy, PlayerLoop.OnEnable); }
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone;
            PlayerLoop.s_building++;
            try { clone = CloneTree(srcGo, map); }
            finally { PlayerLoop.s_building--; }
            foreach (var kv in map)
                if (kv.Key is Component c)
                {
                    (c as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                    CopyFields(c, kv.Value, map, 0);
                }
            foreach (var clonePart in map.Values) AfterDeserialize(clonePart);

            Transform ct = clone.m_transform, st = srcGo.m_transform;
            Vector3 wp = pos ?? st.position;
            Quaternion wr = rot ?? st.rotation;
            if (parent is not null) { ct.m_parent = parent; parent.m_children.Add(ct); }
            if (pos.HasValue || parent is null || worldStays) { ct.position = wp; ct.rotation = wr; }
            clone.m_name = srcGo.m_name + "(Clone)";
            PlayerLoop.EnterScene(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_name, src.m_transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            Transform st = src.m_transform, t = go.m_transform;
            map[st] = t;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            foreach (var c in src.m_components)
            {
                if (c is Transform) continue;
                var cc = go.AddRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).m_enabled = b.m_enabled;
                cc.hideFlags = c.hideFlags;
                map[c] = cc;
            }
            foreach (var child in st.m_children)
            {
                var cg = CloneTree(child.m_gameObject, map);
                cg.m_transform.m_parent = t;
                t.m_children.Add(cg.m_transform);
            }
            return go;
        }

        // Unity logs an exception thrown by a deserialization callback and goes on.
        internal static void AfterDeserialize(object o)
        {
            try { (o as ISerializationCallbackReceiver)?.OnAfterDeserialize(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // The fields Unity serializes: public or [SerializeField], not [NonSerialized], not static,
        // readonly or const, of a serializable type. The engine stand-ins' own state counts as
        // serialized whatever its visibility (it stands for the engine's native data).
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (!s_fields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (Array.IndexOf(s_core, t) >= 0) continue;
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (IsSerialized(f)) list.Add(f);
                }
                s_fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!IsSerializableType(f.FieldType, false)) return false;
            return IsEngine(f) || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static bool IsEngine(FieldInfo f) => f.DeclaringType.Assembly == s_engine;

        internal static bool IsSerializableType(Type t, bool element)
        {
            // IntPtr and UIntPtr count as primitive here, and so as serialized; Unity does not
            // serialize them.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true);
            if (IsList(t)) return !element && IsSerializableType(t.GetGenericArguments()[0], true);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t.IsByRef) return false;
            if (t.Assembly == s_engine) return true;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                var v = f.GetValue(src);
                f.SetValue(dst, v is null ? (IsEngine(f) ? null : DefaultFor(f.FieldType, depth)) : CopyValue(v, map, depth));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v is null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return r;
            }
            if (IsList(t))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) r.Add(CopyValue(e, map, depth));
                return r;
            }
            if (t.IsValueType && t.Assembly == s_engine) return v;
            if (depth >= MaxDepth) return t.IsValueType ? Activator.CreateInstance(t) : null;
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var copy = Create(t);
            CopyFields(v, copy, map, depth + 1);
            AfterDeserialize(copy);
            return copy;
        }

        // What a null serialized field of a game script reads as after Unity deserializes it: an empty
        // string, array or list, a new plain serializable object; references stay null.
        internal static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth) return null;
            object o;
            try { o = Activator.CreateInstance(t, true); } catch (Exception) { return null; }
            FillNulls(o, depth + 1);
            return o;
        }

        internal static void FillNulls(object o, int depth)
        {
            foreach (var f in SerializedFields(o.GetType()))
                if (!IsEngine(f) && !f.FieldType.IsValueType && f.GetValue(o) is null)
                    f.SetValue(o, DefaultFor(f.FieldType, depth));
        }
    }
}
