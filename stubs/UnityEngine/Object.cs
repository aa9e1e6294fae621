// Stand-in for UnityEngine.Object: base of every engine object. A destroyed object compares equal
// to null and converts to false, as in Unity. Instantiate clones (see Cloner.cs); Destroy takes
// effect at the end of the frame (see PlayerLoop.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only None and DontSave of Unity's HideFlags values are declared here.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        internal string m_name = "";
        internal bool m_destroyed;

        public Object() { }

        public string name
        {
            get => this is Component c && c.m_gameObject is not null ? c.m_gameObject.m_name : m_name;
            set { if (this is Component c && c.m_gameObject is not null) c.m_gameObject.m_name = value; else m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool Alive(Object o) => o is not null && !o.m_destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            if (!aa || !ba) return aa == ba;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            PlayerLoop.s_pendingDestroy.Add((obj, t > 0f ? Time.time + t : float.NegativeInfinity));
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in FindAll<T>()) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => new List<T>(FindAll<T>()).ToArray();

        // Active scene objects only, as Unity: no assets, nothing inactive or destroyed.
        static IEnumerable<T> FindAll<T>() where T : Object
        {
            var objs = PlayerLoop.s_objects;
            for (int i = 0; i < objs.Count; i++)
            {
                var go = objs[i];
                if (go.m_destroyed || !go.m_inScene || !go.m_activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                for (int j = 0; j < go.m_components.Count; j++)
                    if (go.m_components[j] is T c && !go.m_components[j].m_destroyed) yield return c;
            }
        }
    }
}
