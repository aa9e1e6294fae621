// Stand-in for UnityEngine.GameObject: name, tag, layer, active flag, a Transform and a list of
// components; SetActive and AddComponent drive the life cycle (PlayerLoop.cs) for scene objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true, m_activeInHierarchy = true, m_inScene, m_dying;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (PlayerLoop.s_building == 0) { m_inScene = true; PlayerLoop.s_objects.Add(this); }
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => m_transform;
        /// <summary>
        /// Any string is accepted in this stub; Unity throws when it is given a tag that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            UpdateActive();
        }

        // Recomputes activeInHierarchy down the whole tree first, then, for scene objects, fires
        // Awake/OnEnable/OnDisable in hierarchy order: a parent's Awake already sees its children
        // active, as in Unity.
        internal void UpdateActive()
        {
            var changed = new List<GameObject>();
            Recompute(changed);
            foreach (var go in changed)
                if (go.m_inScene)
                    for (int i = 0; i < go.m_components.Count; i++)
                        if (go.m_components[i] is MonoBehaviour mb) PlayerLoop.Refresh(mb);
        }

        void Recompute(List<GameObject> changed)
        {
            var p = m_transform.m_parent;
            bool now = !m_dying && m_activeSelf && (p is null || p.m_gameObject.m_activeInHierarchy);
            if (now == m_activeInHierarchy) return;
            m_activeInHierarchy = now;
            changed.Add(this);
            foreach (var child in m_transform.m_children) child.m_gameObject.Recompute(changed);
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in PlayerLoop.s_objects)
                if (!go.m_destroyed && go.m_inScene && go.m_activeInHierarchy && go.tag == tag) list.Add(go);
            return list.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Only the first type that a RequireComponent names is read here; Unity also adds its
            // second and third required types.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
            var c = AddRaw(type);
            if (c is MonoBehaviour mb && m_inScene) { PlayerLoop.s_behaviours.Add(mb); PlayerLoop.Refresh(mb); }
            return c;
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < m_components.Count; i++)
                if (type.IsInstanceOfType(m_components[i])) return m_components[i];
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            for (int i = 0; i < m_components.Count; i++)
                if (m_components[i] is T t) results.Add(t);
        }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var t in InChildren<T>(m_transform, includeInactive)) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => new List<T>(InChildren<T>(m_transform, includeInactive)).ToArray();

        static IEnumerable<T> InChildren<T>(Transform tr, bool includeInactive)
        {
            var go = tr.m_gameObject;
            if (!includeInactive && !go.m_activeInHierarchy) yield break;
            for (int i = 0; i < go.m_components.Count; i++)
                if (go.m_components[i] is T t) yield return t;
            foreach (var child in tr.m_children.ToArray())
                foreach (var t in InChildren<T>(child, includeInactive)) yield return t;
        }

        public T GetComponentInParent<T>()
        {
            for (var tr = m_transform; tr is not null; tr = tr.m_parent)
            {
                if (!tr.m_gameObject.m_activeInHierarchy) continue;
                var c = tr.m_gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }
}
