// Part of the Unity engine stand-in: replaces Unity's coroutine scheduler, yield instructions, AsyncOperation and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutines.Wait wait;
        internal int waitFrame;
        internal float waitUntil;
        internal object waitObject;
        internal bool done;
        internal List<Coroutine> waiters;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    // Any yielded CustomYieldInstruction waits while keepWaiting is true (checked once a frame, after Update).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < waitUntil;
                if (!wait)
                {
                    waitUntil = -1f;
                }
                return wait;
            }
        }

        public override void Reset()
        {
            waitUntil = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    // A yielded AsyncOperation waits until isDone. Other parts derive from it and call Complete() on the main
    // thread (e.g. from a Frame hook) when their work is finished.
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        bool m_CompletedRaised;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_IsDone ? 1f : m_Progress; }
        }

        /// <summary>
        /// Only stored here; Unity uses it to order pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }

        /// <summary>
        /// Complete ignores this flag, whereas Unity keeps a scene load short of done, with
        /// progress held at 0.9, while it is false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_CompletedRaised)
                {
                    Coroutines.Call(value, this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove
            {
                m_Completed -= value;
            }
        }

        internal void Complete()
        {
            if (m_IsDone)
            {
                return;
            }
            m_IsDone = true;
            m_Progress = 1f;
            m_CompletedRaised = true;
            var handlers = m_Completed;
            m_Completed = null;
            if (handlers != null)
            {
                foreach (Action<AsyncOperation> h in handlers.GetInvocationList())
                {
                    Coroutines.Call(h, this);
                }
            }
        }
    }

    internal static class Coroutines
    {
        internal enum Wait
        {
            Running,
            NextFrame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Custom,
            Async,
            Coroutine
        }

        sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string name;
            internal float due;
            internal float rate;
            internal bool cancelled;
        }

        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine until it yields something that waits (nested IEnumerators run at once, as in Unity).
        static void Step(Coroutine co)
        {
            co.wait = Wait.Running;
            co.waitObject = null;
            while (!co.done)
            {
                if (!(co.owner is null) && co.owner.destroyed)
                {
                    Finish(co);
                    return;
                }
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                if (Suspend(co, top.Current))
                {
                    return;
                }
            }
        }

        static bool Suspend(Coroutine co, object yielded)
        {
            co.waitFrame = Time.frameCount;
            switch (yielded)
            {
                case null:
                    co.wait = Wait.NextFrame;
                    return true;
                case WaitForSeconds w:
                    co.wait = Wait.Seconds;
                    co.waitUntil = Time.time + w.m_Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    co.wait = Wait.EndOfFrame;
                    return true;
                case WaitForFixedUpdate _:
                    co.wait = Wait.FixedUpdate;
                    return true;
                case CustomYieldInstruction custom:
                    if (!KeepWaiting(co, custom))
                    {
                        return co.done;
                    }
                    co.wait = Wait.Custom;
                    co.waitObject = custom;
                    return true;
                case AsyncOperation op:
                    if (op.isDone)
                    {
                        return false;
                    }
                    co.wait = Wait.Async;
                    co.waitObject = op;
                    return true;
                case Coroutine other:
                    if (other.done || ReferenceEquals(other, co))
                    {
                        return false;
                    }
                    co.wait = Wait.Coroutine;
                    co.waitObject = other;
                    (other.waiters ?? (other.waiters = new List<Coroutine>())).Add(co);
                    return true;
                case IEnumerator nested:
                    co.stack.Push(nested);
                    return false;
                default:
                    co.wait = Wait.NextFrame;
                    return true;
            }
        }

        static bool KeepWaiting(Coroutine co, CustomYieldInstruction custom)
        {
            try
            {
                return custom.keepWaiting;
            }
            catch (Exception e)
            {
                Debug.LogException(e, co.owner);
                Finish(co);
                return false;
            }
        }

        static void Finish(Coroutine co)
        {
            if (co.done)
            {
                return;
            }
            co.done = true;
            running.Remove(co);
            ResumeWaiters(co);
        }

        static void ResumeWaiters(Coroutine co)
        {
            var waiters = co.waiters;
            co.waiters = null;
            if (waiters == null)
            {
                return;
            }
            foreach (var w in waiters)
            {
                if (!w.done && w.wait == Wait.Coroutine && ReferenceEquals(w.waitObject, co))
                {
                    Step(w);
                }
            }
        }

        internal static void Stop(Predicate<Coroutine> match)
        {
            var stopped = running.FindAll(match);
            if (stopped.Count == 0)
            {
                return;
            }
            foreach (var co in stopped)
            {
                co.done = true;
                running.Remove(co);
            }
            foreach (var co in stopped)
            {
                ResumeWaiters(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (owner is null)
            {
                return;
            }
            Stop(co => ReferenceEquals(co.owner, owner));
        }

        // After Update: yield null, WaitForSeconds, CustomYieldInstruction and AsyncOperation waits.
        internal static void ResumeAfterUpdate()
        {
            int frame = Time.frameCount;
            foreach (var co in running.ToArray())
            {
                if (co.done || co.waitFrame >= frame)
                {
                    continue;
                }
                switch (co.wait)
                {
                    case Wait.NextFrame:
                        Step(co);
                        break;
                    case Wait.Seconds:
                        if (Time.time >= co.waitUntil)
                        {
                            Step(co);
                        }
                        break;
                    case Wait.Custom:
                        if (!KeepWaiting(co, (CustomYieldInstruction)co.waitObject) && !co.done)
                        {
                            Step(co);
                        }
                        break;
                    case Wait.Async:
                        if (((AsyncOperation)co.waitObject).isDone)
                        {
                            Step(co);
                        }
                        break;
                }
            }
        }

        internal static void ResumeEndOfFrame()
        {
            Resume(Wait.EndOfFrame);
        }

        internal static void ResumeFixedUpdate()
        {
            Resume(Wait.FixedUpdate);
        }

        static void Resume(Wait kind)
        {
            foreach (var co in running.ToArray())
            {
                if (!co.done && co.wait == kind)
                {
                    Step(co);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            invokes.Add(new Invocation { owner = owner, name = name, due = Time.time + Math.Max(0f, time), rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            foreach (var inv in invokes)
            {
                if (ReferenceEquals(inv.owner, owner) && (name == null || inv.name == name))
                {
                    inv.cancelled = true;
                }
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            foreach (var inv in invokes)
            {
                if (!inv.cancelled && ReferenceEquals(inv.owner, owner) && (name == null || inv.name == name))
                {
                    return true;
                }
            }
            return false;
        }

        // After Update, before the coroutines (scaled time, as Unity's Invoke).
        internal static void ProcessInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.cancelled)
                {
                    continue;
                }
                if (inv.owner.destroyed)
                {
                    inv.cancelled = true;
                    continue;
                }
                if (Time.time < inv.due)
                {
                    continue;
                }
                if (inv.rate > 0f)
                {
                    inv.due += inv.rate;
                }
                else
                {
                    inv.cancelled = true;
                }
                var m = Messages.Find(inv.owner.GetType(), inv.name, false);
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.name + " couldn't be called.");
                    continue;
                }
                Messages.Invoke(inv.owner, m, null, false);
            }
            invokes.RemoveAll(inv => inv.cancelled);
        }

        internal static void Call(Action<AsyncOperation> handler, AsyncOperation op)
        {
            try
            {
                handler(op);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Reset()
        {
            foreach (var co in running)
            {
                co.done = true;
            }
            running.Clear();
            invokes.Clear();
        }
    }
}
