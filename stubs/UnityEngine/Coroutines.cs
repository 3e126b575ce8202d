// Stands in for the Unity engine's coroutines and yield instructions: the same names (Coroutine,
// WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate,
// CustomYieldInstruction) resumed by EngineHost's frame loop. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Gives each Coroutine a stack of enumerators. Start runs it at once up to its first yield,
    /// and EngineHost's frame loop then resumes it after Update, after each fixed step or at the
    /// end of the frame. It stops when its object is destroyed or goes inactive, when it throws, or
    /// when Stop is called. Unlike Unity, where WaitForSecondsRealtime follows the wall clock,
    /// Time.realtimeSinceStartup here moves only as EngineHost runs frames, so that wait ends after
    /// simulated frames.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool waiting = Time.realtimeSinceStartup < m_WaitUntil - 1e-5f;
                if (!waiting) m_WaitUntil = -1f;
                return waiting;
            }
        }

        public override void Reset() { m_WaitUntil = -1f; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_ResumeTime;
        internal int m_YieldFrame;
        internal bool m_Done;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Active = new List<Coroutine>();

        internal static void Clear() => s_Active.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{(owner != null ? owner.name : "null")}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Active.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (Object.IsNull(co.m_Owner)) { Finish(co, false); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    EngineHost.ReportException(e);
                    Finish(co, false);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co, true); return; }
                    continue;
                }
                object y = top.Current;
                co.m_YieldFrame = Time.frameCount;
                switch (y)
                {
                    case Coroutine child:
                        if (child.m_Done) continue;
                        co.m_Wait = child;
                        child.m_Waiters.Add(co);
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        co.m_Wait = w;
                        co.m_ResumeTime = Time.time + w.m_Seconds;
                        return;
                    default:
                        co.m_Wait = y;
                        return;
                }
            }
        }

        static void Finish(Coroutine co, bool resumeWaiters)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            s_Active.Remove(co);
            var waiters = co.m_Waiters.ToArray();
            co.m_Waiters.Clear();
            if (!resumeWaiters) return;
            foreach (var w in waiters)
            {
                if (w.m_Done || !ReferenceEquals(w.m_Wait, co)) continue;
                w.m_Wait = null;
                Step(w);
            }
        }

        static bool OwnerAlive(Coroutine co)
        {
            var o = co.m_Owner;
            return !Object.IsNull(o) && o.gameObject != null && o.gameObject.activeInHierarchy;
        }

        internal static void ResumeUpdate()
        {
            foreach (var co in s_Active.ToArray())
            {
                if (co.m_Done) continue;
                if (!OwnerAlive(co)) { Finish(co, false); continue; }
                bool ready;
                switch (co.m_Wait)
                {
                    case null:
                        ready = co.m_YieldFrame < Time.frameCount;
                        break;
                    case WaitForSeconds _:
                        ready = co.m_YieldFrame < Time.frameCount && Time.time >= co.m_ResumeTime - 1e-5f;
                        break;
                    case CustomYieldInstruction custom:
                        ready = co.m_YieldFrame < Time.frameCount && !custom.keepWaiting;
                        break;
                    case AsyncOperation op:
                        ready = op.isDone;
                        break;
                    case Coroutine _:
                    case WaitForFixedUpdate _:
                    case WaitForEndOfFrame _:
                        ready = false;
                        break;
                    default:
                        ready = co.m_YieldFrame < Time.frameCount;
                        break;
                }
                if (!ready) continue;
                co.m_Wait = null;
                Step(co);
            }
        }

        internal static void ResumeFixed() => ResumeKind<WaitForFixedUpdate>();

        internal static void ResumeEndOfFrame() => ResumeKind<WaitForEndOfFrame>();

        static void ResumeKind<T>()
        {
            foreach (var co in s_Active.ToArray())
            {
                if (co.m_Done || !(co.m_Wait is T)) continue;
                if (!OwnerAlive(co)) { Finish(co, false); continue; }
                co.m_Wait = null;
                Step(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Active.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && ReferenceEquals(co.m_Routine, routine)) Finish(co, false);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, owner)) Finish(routine, false);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Active.ToArray())
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co, false);
        }
    }
}
