// Stand-in for UnityEngine's coroutines, yield instructions and Invoke scheduling, driven by StandInEngine.Step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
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
        float until = -1f;
        readonly float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
        public override void Reset() => until = -1f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutines.Phase phase;
        internal double resumeAt;
        internal int notBeforeFrame;
        internal Coroutine waitingFor;
        internal bool done;
        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        internal enum Phase { Frame, Time, EndOfFrame, Fixed, Other }
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null || !Object.IsAlive(owner)) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        // Runs the coroutine until its next wait; returns when it waits or ends.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (!Object.IsAlive(c.owner) || !c.owner.gameObject.activeInHierarchy) { Finish(c); return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null: Wait(c, Phase.Frame, 1); return;
                    case WaitForSeconds w: Wait(c, Phase.Time, 1); c.resumeAt = StandInEngine.timeD + w.seconds; return;
                    case WaitForEndOfFrame _: Wait(c, Phase.EndOfFrame, StandInEngine.inEndOfFrame ? 1 : 0); return;
                    case WaitForFixedUpdate _: Wait(c, Phase.Fixed, 0); return;
                    case Coroutine other:
                        if (other.done) continue;
                        Wait(c, Phase.Other, 0); c.waitingFor = other; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        Wait(c, Phase.Other, 0); c.waitingFor = null; ops[c] = op; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    default: Wait(c, Phase.Frame, 1); return;
                }
            }
        }

        static void Wait(Coroutine c, Phase phase, int frames)
        {
            c.phase = phase;
            c.notBeforeFrame = Time.frameCount + frames;
        }

        static readonly Dictionary<Coroutine, AsyncOperation> ops = new Dictionary<Coroutine, AsyncOperation>();

        static void Finish(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            running.Remove(c);
            ops.Remove(c);
            foreach (Coroutine w in running.ToArray())
                if (w.waitingFor == c && !w.done) { w.waitingFor = null; Advance(w); }
        }

        internal static void Run(Phase phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || Time.frameCount < c.notBeforeFrame) continue;
                bool due = c.phase == phase;
                if (phase == Phase.Frame)
                {
                    if (c.phase == Phase.Time && StandInEngine.timeD >= c.resumeAt) due = true;
                    if (c.phase == Phase.Other && ops.TryGetValue(c, out AsyncOperation op) && op.isDone) { ops.Remove(c); due = true; }
                }
                if (due) Advance(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner) Finish(routine);
        }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner && c.root == routine) Finish(c);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner) Finish(c);
        }
    }

    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour owner; public string name; public double at; public float repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time, float repeat)
        {
            if (Messages.Find(owner.GetType(), name, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            entries.Add(new Entry { owner = owner, name = name, at = StandInEngine.timeD + Math.Max(0f, time), repeat = repeat });
        }
        internal static void Cancel(MonoBehaviour owner, string name) => entries.RemoveAll(e => e.owner == (object)owner && (name == null || e.name == name));

        internal static void Run()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (!entries.Contains(e) || StandInEngine.timeD < e.at) continue;
                if (!Object.IsAlive(e.owner)) { entries.Remove(e); continue; }
                // A repeat rate of zero or less runs the method once and drops it here, whereas
                // Unity's InvokeRepeating rejects such a rate.
                if (e.repeat > 0f) e.at += e.repeat; else entries.Remove(e);
                if (e.owner.gameObject.activeInHierarchy) Messages.Call(e.owner, Messages.Find(e.owner.GetType(), e.name, 0), null);
            }
        }
    }
}
