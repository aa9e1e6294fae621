// Stand-in for UnityEngine.MonoBehaviour, YieldInstruction, WaitForSeconds and Coroutine: game
// scripts; the frame loop (PlayerLoop.cs) calls their life-cycle methods by name and runs their
// coroutines and Invokes.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// Scripts can create this with new, which Unity's Coroutine does not allow, since its
    /// constructor is private.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int epoch, steppedFrame = -1;
        internal object wait;
        internal float resumeAt;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_enableCalled;
        internal int m_epoch; // bumped when the object goes inactive: its coroutines stop
        internal Delegate[] m_calls;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_gameObject.m_inScene || !m_gameObject.m_activeInHierarchy || m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, routine = routine, epoch = m_epoch };
            PlayerLoop.s_coroutines.Add(co);
            PlayerLoop.Step(co);
            return co;
        }

        public void Invoke(string methodName, float time)
        {
            MethodInfo m = null;
            for (var t = GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethod(methodName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
            PlayerLoop.s_invokes.Add(new PlayerLoop.InvokeEntry { owner = this, method = m, due = Time.time + time });
        }
    }
}
