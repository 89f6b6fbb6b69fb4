// Stand-in for Unity's coroutine and Invoke scheduling: yield instructions resumed at Unity's points of the frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Done;
        internal Coroutines.Wait m_Wait;
        internal int m_Frame;
        internal int m_Stamp;
        internal float m_Until;
        internal Coroutine m_WaitOn;
        internal AsyncOperation m_Op;

        internal Coroutine()
        {
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed partial class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        private static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

        internal bool m_IsDone = true;
        internal float m_Progress = 1f;
        private int m_ReadyFrame;
        private Action m_OnComplete;
        private Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress => m_Progress;
        public bool allowSceneActivation { get; set; } = true;

        internal void Begin(Action onComplete)
        {
            m_IsDone = false;
            m_Progress = 0f;
            m_OnComplete = onComplete;
            // Completion comes at the first ProcessPending at least one frame later, however much
            // work the load holds. Unity's operations finish when their work does.
            m_ReadyFrame = Time.frameCount + 1;
            s_Pending.Add(this);
        }

        internal void Complete()
        {
            m_IsDone = true;
            m_Progress = 1f;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            try
            {
                handlers?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ProcessPending()
        {
            foreach (AsyncOperation op in s_Pending.ToArray())
            {
                if (Time.frameCount < op.m_ReadyFrame)
                {
                    continue;
                }
                if (!op.allowSceneActivation)
                {
                    op.m_Progress = 0.9f;
                    continue;
                }
                s_Pending.Remove(op);
                try
                {
                    op.m_OnComplete?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                op.Complete();
            }
        }

        internal static void ClearPending() => s_Pending.Clear();
    }

    internal static class Coroutines
    {
        internal enum Phase
        {
            FixedUpdate,
            Update,
            EndOfFrame
        }

        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Routine,
            Async
        }

        private static readonly List<Coroutine> s_Active = new List<Coroutine>();
        private static int s_Stamp;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || !owner.m_GameObject.m_ActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Active.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Owner.m_Destroyed)
                {
                    Finish(co);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                co.m_Frame = Time.frameCount;
                co.m_Stamp = s_Stamp;
                co.m_Wait = Wait.NextFrame;
                switch (y)
                {
                    case WaitForSeconds w:
                        co.m_Wait = Wait.Seconds;
                        co.m_Until = Time.time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_Wait = Wait.FixedUpdate;
                        return;
                    case Coroutine other:
                        if (other.m_Done || ReferenceEquals(other, co))
                        {
                            continue;
                        }
                        co.m_Wait = Wait.Routine;
                        co.m_WaitOn = other;
                        other.m_Waiters.Add(co);
                        return;
                    case AsyncOperation op:
                        co.m_Wait = Wait.Async;
                        co.m_Op = op;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            if (co.m_Done)
            {
                return;
            }
            co.m_Done = true;
            foreach (Coroutine waiter in co.m_Waiters.ToArray())
            {
                if (!waiter.m_Done && waiter.m_Wait == Wait.Routine && ReferenceEquals(waiter.m_WaitOn, co))
                {
                    waiter.m_Wait = Wait.None;
                    waiter.m_WaitOn = null;
                    Step(waiter);
                }
            }
            co.m_Waiters.Clear();
        }

        internal static void Resume(Phase phase)
        {
            s_Stamp++;
            int frame = Time.frameCount;
            foreach (Coroutine co in s_Active.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                if (co.m_Owner.m_Destroyed)
                {
                    Finish(co);
                    continue;
                }
                bool resume;
                switch (co.m_Wait)
                {
                    case Wait.NextFrame:
                        resume = phase == Phase.Update && frame > co.m_Frame;
                        break;
                    case Wait.Seconds:
                        resume = phase == Phase.Update && frame > co.m_Frame && Time.time >= co.m_Until;
                        break;
                    case Wait.Async:
                        resume = phase == Phase.Update && frame > co.m_Frame && co.m_Op.isDone;
                        break;
                    case Wait.FixedUpdate:
                        resume = phase == Phase.FixedUpdate && co.m_Stamp < s_Stamp;
                        break;
                    case Wait.EndOfFrame:
                        resume = phase == Phase.EndOfFrame && co.m_Stamp < s_Stamp;
                        break;
                    default:
                        resume = false;
                        break;
                }
                if (resume)
                {
                    Step(co);
                }
            }
            s_Active.RemoveAll(c => c.m_Done);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, owner))
            {
                Finish(routine);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            List<Coroutine> stopped = null;
            foreach (Coroutine co in s_Active)
            {
                if (!co.m_Done && ReferenceEquals(co.m_Owner, owner))
                {
                    co.m_Done = true;
                    (stopped ??= new List<Coroutine>()).Add(co);
                }
            }
            if (stopped == null)
            {
                return;
            }
            foreach (Coroutine co in stopped)
            {
                co.m_Done = false;
                Finish(co);
            }
        }

        internal static void Clear() => s_Active.Clear();
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            internal MonoBehaviour target;
            internal string name;
            internal float time;
            internal float rate;
            internal bool cancelled;
        }

        private static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string name, float delay, float rate)
        {
            s_Entries.Add(new Entry { target = target, name = name, time = Time.time + delay, rate = rate });
        }

        internal static void Run()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.cancelled || e.target.m_Destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.time < e.time)
                {
                    continue;
                }
                if (e.rate > 0f)
                {
                    e.time += e.rate;
                }
                else
                {
                    e.cancelled = true;
                }
                if (!Messages.InvokeByName(e.target, e.name))
                {
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.name + " couldn't be called.");
                    e.cancelled = true;
                }
            }
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static void Cancel(MonoBehaviour target, string name)
        {
            foreach (Entry e in s_Entries)
            {
                if (ReferenceEquals(e.target, target) && (name == null || e.name == name))
                {
                    e.cancelled = true;
                }
            }
        }

        internal static void Clear() => s_Entries.Clear();
    }
}
