// Stand-in for the engine's frame loop (no Unity counterpart in the scripts' API): one call of
// Frame() advances one frame and calls the scripts' life cycle as Unity does; Reset() clears
// everything for tests. Used by the start (host/) and by tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        // Length of one frame in unscaled seconds.
        public static float FrameDuration = 1f / 60f;

        internal static int s_building; // > 0 while asset or clone trees are built out of the scene
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        internal static readonly List<(Object obj, float due)> s_pendingDestroy = new List<(Object, float)>();

        internal sealed class InvokeEntry { public MonoBehaviour owner; public MethodInfo method; public float due; public bool done; }

        internal const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnDisable = 6, OnDestroy = 7;
        static readonly string[] s_names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        static readonly Action s_none = () => { };
        static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();

        public static void Frame()
        {
            Time.BeginFrame(FrameDuration);
            Input.BeginFrame();

            int n = s_behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = s_behaviours[i];
                if (!b.m_started && b.m_enableCalled && !b.m_destroyed) { b.m_started = true; Call(b, Start); }
            }

            while (Time.fixedDeltaTime > 0f && Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixed = true;
                try { Pass(FixedUpdate); } finally { Time.s_inFixed = false; }
            }

            Pass(Update);

            n = s_coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = s_coroutines[i];
                if (co.done || co.steppedFrame == Time.frameCount) continue;
                if (co.owner.m_destroyed || !co.owner.m_gameObject.m_activeInHierarchy || co.epoch != co.owner.m_epoch) { co.done = true; continue; }
                bool ready = co.wait switch
                {
                    WaitForSeconds _ => Time.time >= co.resumeAt,
                    Coroutine c => c.done,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
                if (ready) Step(co);
            }

            n = s_invokes.Count;
            for (int i = 0; i < n; i++)
            {
                var iv = s_invokes[i];
                if (iv.done) continue;
                if (iv.owner.m_destroyed) { iv.done = true; continue; }
                if (Time.time < iv.due) continue;
                iv.done = true;
                try { iv.method.Invoke(iv.owner, null); }
                catch (Exception e) { Debug.LogException(e); }
            }

            Pass(LateUpdate);

            ProcessDestroys(Time.time);
            s_objects.RemoveAll(o => o.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.done);
            s_invokes.RemoveAll(iv => iv.done);
        }

        // A new start of the program, for tests: destroys every object at once (scene objects,
        // loaded assets), forgets the Resources cache and the in-memory PlayerPrefs (read back from
        // the file at next use), resets Time's scale, Input and Random's seed, and sets the
        // scripts' static fields back to their first values, as a restart (a domain reload) does.
        public static void Reset()
        {
            ReloadScriptStatics();
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent is null) DestroyNow(go);
            foreach (var go in s_objects) MarkDestroyed(go);
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_pendingDestroy.Clear();
            s_building = 0;
            AssetLoader.Reset();
            PlayerPrefs.Forget();
            Time.Reset();
            Input.Reset();
            Random.Reset();
        }

        // The scripts' static fields as they stood after their types were first initialised,
        // taken at the first Reset. The scripts' assemblies are those built against the engine,
        // except test assemblies.
        static List<(FieldInfo field, object value)> s_firstStatics;

        static void ReloadScriptStatics()
        {
            if (s_firstStatics == null)
            {
                s_firstStatics = new List<(FieldInfo, object)>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var refs = asm.GetReferencedAssemblies();
                    if (!Array.Exists(refs, r => r.Name == "Stubs") || Array.Exists(refs, r => r.Name.StartsWith("xunit"))) continue;
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                    foreach (var t in types)
                    {
                        if (t.ContainsGenericParameters) continue;
                        foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!f.IsLiteral && !f.IsInitOnly) s_firstStatics.Add((f, Copy(f.GetValue(null))));
                    }
                }
                return;
            }
            foreach (var (field, value) in s_firstStatics) field.SetValue(null, Copy(value));
        }

        // A fresh copy of a first value: arrays and collections are copied so that what a run adds
        // to them doesn't carry into the next start; engine objects of an earlier start are gone.
        static object Copy(object value)
        {
            switch (value)
            {
                case null: return null;
                case Object _: return null;
                case Array a: return a.Clone();
                case ICollection c when value.GetType().IsGenericType:
                    return Activator.CreateInstance(value.GetType(), value);
                default: return value;
            }
        }

        static void Pass(int which)
        {
            int n = s_behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = s_behaviours[i];
                if (b.m_started && b.m_enableCalled && !b.m_destroyed) Call(b, which);
            }
        }

        internal static MethodInfo[] Methods(Type type)
        {
            if (!s_methods.TryGetValue(type, out var ms))
            {
                ms = new MethodInfo[s_names.Length];
                for (int i = 0; i < ms.Length; i++)
                    for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                    {
                        var m = t.GetMethod(s_names[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                        if (m != null) { ms[i] = m; break; }
                    }
                s_methods[type] = ms;
            }
            return ms;
        }

        // Calls a life-cycle method of a script; an exception is logged, not passed on, as Unity does.
        internal static void Call(MonoBehaviour b, int which)
        {
            var calls = b.m_calls ??= new Delegate[s_names.Length];
            var d = calls[which];
            if (d == null)
            {
                var m = Methods(b.GetType())[which];
                d = calls[which] = m == null ? s_none
                    : m.ReturnType == typeof(void) ? m.CreateDelegate(typeof(Action), b)
                    : m.ReturnType == typeof(IEnumerator) ? m.CreateDelegate(typeof(Func<IEnumerator>), b)
                    : new Func<object>(() => m.Invoke(b, null));
            }
            if (ReferenceEquals(d, s_none)) return;
            try
            {
                if (d is Action a) a();
                else if (d is Func<IEnumerator> f) { var e = f(); if (e != null) b.StartCoroutine(e); }
                else ((Func<object>)d)();
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // OnApplicationPause(paused) to every live script, as a device sends when the app goes to
        // the background or comes back.
        internal static void ApplicationPause(bool paused)
        {
            foreach (var b in s_behaviours.ToArray())
            {
                if (!b.isActiveAndEnabled || b.m_destroyed) continue;
                MethodInfo m = null;
                for (var t = b.GetType(); t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    m = t.GetMethod("OnApplicationPause", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null);
                if (m == null) continue;
                try { m.Invoke(b, new object[] { paused }); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // Awake/OnEnable/OnDisable of a non-script object (a ScriptableObject asset).
        internal static void CallOn(Object o, int which)
        {
            var m = Methods(o.GetType())[which];
            if (m == null) return;
            try { m.Invoke(o, null); } catch (Exception e) { Debug.LogException(e); }
        }

        // Brings a script's state in line with its enabled flag and its object's activeInHierarchy.
        internal static void Refresh(MonoBehaviour mb)
        {
            var go = mb.m_gameObject;
            if (!go.m_inScene || mb.m_destroyed) return;
            if (go.m_activeInHierarchy && !mb.m_awoken) { mb.m_awoken = true; Call(mb, Awake); }
            bool want = mb.m_enabled && go.m_activeInHierarchy && !mb.m_destroyed;
            if (want && !mb.m_enableCalled) { mb.m_enableCalled = true; Call(mb, OnEnable); }
            else if (!want && mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, OnDisable); }
            if (!go.m_activeInHierarchy) mb.m_epoch++;
        }

        // Runs a coroutine up to its next yield.
        internal static void Step(Coroutine co)
        {
            co.steppedFrame = Time.frameCount;
            co.wait = null;
            while (true)
            {
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (!more || co.owner.m_destroyed) { co.done = true; return; }
                object cur = co.routine.Current;
                if (cur is IEnumerator nested)
                {
                    var child = co.owner.StartCoroutine(nested);
                    if (child == null || child.done) continue;
                    cur = child;
                }
                if (cur is Coroutine c && c.done) continue;
                if (cur is WaitForSeconds w) co.resumeAt = Time.time + w.m_Seconds;
                co.wait = cur;
                return;
            }
        }

        // Adds a tree built out of the scene (a clone) to the scene, then wakes what is active.
        internal static void EnterScene(GameObject root)
        {
            Walk(root, go =>
            {
                go.m_inScene = true;
                go.m_activeInHierarchy = false;
                s_objects.Add(go);
                foreach (var c in go.m_components) if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            });
            root.UpdateActive();
        }

        internal static void Walk(GameObject go, Action<GameObject> action)
        {
            action(go);
            foreach (var child in go.m_transform.m_children.ToArray()) Walk(child.m_gameObject, action);
        }

        internal static void ProcessDestroys(float now)
        {
            for (bool any = true; any;)
            {
                any = false;
                for (int i = 0; i < s_pendingDestroy.Count; i++)
                {
                    var (o, due) = s_pendingDestroy[i];
                    if (due > now) continue;
                    s_pendingDestroy.RemoveAt(i--);
                    DestroyNow(o);
                    any = true;
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_destroyed) return;
            var owner = o as GameObject ?? (o as Component)?.m_gameObject;
            if (owner is not null && !owner.m_inScene)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss: " + o.name);
                return;
            }
            if (o is GameObject go)
            {
                go.m_dying = true;
                go.UpdateActive(); // OnDisable down the tree
                Walk(go, g => { foreach (var c in g.m_components.ToArray()) if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Call(mb, OnDestroy); });
                var p = go.m_transform.m_parent;
                if (p is not null) { p.m_children.Remove(go.m_transform); go.m_transform.m_parent = null; }
                MarkDestroyed(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, OnDisable); }
                    if (mb.m_awoken) Call(mb, OnDestroy);
                }
                c.m_gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else o.m_destroyed = true;
        }

        internal static void MarkDestroyed(GameObject go) => Walk(go, g =>
        {
            g.m_destroyed = true;
            foreach (var c in g.m_components) c.m_destroyed = true;
        });
    }
}
