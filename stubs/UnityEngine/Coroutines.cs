// Stand-in for Unity's coroutines and yield instructions (the engine can't be had here): a coroutine runs at once
// up to its first yield, then resumes once a frame after Update (yield null, WaitForSeconds, WaitUntil, WaitWhile,
// CustomYieldInstruction, AsyncOperation, another Coroutine or a nested IEnumerator), after FixedUpdate
// (WaitForFixedUpdate) or at the end of the frame (WaitForEndOfFrame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;
        internal float m_WaitUntilTime;
        internal bool m_Done;
        internal int m_LastStepFrame = -1;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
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

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    internal sealed class CoroutineRunner
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        private readonly List<Coroutine> m_Running = new List<Coroutine>();

        internal Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            m_Running.Add(co);
            Step(co);
            return co;
        }

        internal void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine co in m_Running.ToArray())
                if (co.m_Owner == (object)owner && ReferenceEquals(co.m_Routine, routine)) Finish(co);
        }

        internal void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine == null) return;
            if (ReferenceEquals(routine.m_Owner, owner)) Finish(routine);
        }

        internal void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in m_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && co.m_MethodName == methodName) Finish(co);
        }

        internal void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in m_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
        }

        internal void Clear() => m_Running.Clear();

        private void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            m_Running.Remove(co);
        }

        internal void Resume(Phase phase)
        {
            foreach (Coroutine co in m_Running.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { Finish(co); continue; }
                // As in Unity, what a coroutine yields in a frame is waited on from the next frame's pass.
                if (phase == Phase.Update && co.m_LastStepFrame == Time.frameCount) continue;
                if (!IsReady(co, phase)) continue;
                co.m_Waiting = null;
                Step(co);
            }
        }

        private static bool IsReady(Coroutine co, Phase phase)
        {
            object w = co.m_Waiting;
            switch (w)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
                default:
                    if (phase != Phase.Update) return false;
                    break;
            }
            switch (w)
            {
                case null:
                    return true;
                case WaitForSeconds _:
                    return Time.time >= co.m_WaitUntilTime;
                case Coroutine other:
                    return other.m_Done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation op:
                    return op.isDone;
                // A yielded Task is waited on here until it completes, unlike Unity, which does
                // not treat a Task as a yield instruction and resumes the coroutine on the next
                // frame as it does for any unknown object.
                case System.Threading.Tasks.Task task:
                    return task.IsCompleted;
                default:
                    return true;
            }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        private void Step(Coroutine co)
        {
            co.m_LastStepFrame = Time.frameCount;
            while (!co.m_Done && co.m_Stack.Count > 0)
            {
                if (co.m_Owner.m_Destroyed) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case null:
                        co.m_Waiting = null;
                        return;
                    case WaitForSeconds wfs:
                        co.m_Waiting = wfs;
                        co.m_WaitUntilTime = Time.time + wfs.m_Seconds;
                        return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_Waiting = other;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) continue;
                        co.m_Waiting = custom;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        co.m_Waiting = op;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Waiting = current;
                        return;
                }
            }
            if (co.m_Stack.Count == 0) Finish(co);
        }
    }

    internal sealed class InvokeRunner
    {
        private sealed class Pending
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        private readonly List<Pending> m_Pending = new List<Pending>();

        internal void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            if (repeat == 0f && delay < 0f) delay = 0f;
            m_Pending.Add(new Pending { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
        }

        internal void Cancel(MonoBehaviour owner, string method)
            => m_Pending.RemoveAll(p => ReferenceEquals(p.owner, owner) && (method == null || p.method == method));

        internal bool IsInvoking(MonoBehaviour owner, string method)
            => m_Pending.Exists(p => ReferenceEquals(p.owner, owner) && (method == null || p.method == method));

        internal void Clear() => m_Pending.Clear();

        internal void Run()
        {
            float now = Time.time;
            foreach (Pending p in m_Pending.ToArray())
            {
                if (p.time > now || !m_Pending.Contains(p)) continue;
                if (p.owner.m_Destroyed) { m_Pending.Remove(p); continue; }
                // As in Unity, an Invoke is called even while its behaviour is disabled.
                if (p.repeat > 0f) p.time += p.repeat;
                else m_Pending.Remove(p);
                MethodInfoCall(p.owner, p.method);
            }
        }

        private static void MethodInfoCall(MonoBehaviour owner, string method)
        {
            if (MessageCache.Find(owner.GetType(), method) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            MessageCache.Call(owner, method);
        }
    }
}
