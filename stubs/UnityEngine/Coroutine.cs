// Stand-in for Unity's coroutines and yield instructions (null, WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, nested).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        int yieldFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            owner.coroutines.Add(c);
            EngineLoop.coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop() {
            done = true;
            owner.coroutines.Remove(this);
            EngineLoop.coroutines.Remove(this);
        }

        internal bool Ready(bool endOfFrame) {
            object w = waitingOn;
            // A WaitForEndOfFrame resumes in the pass of EngineLoop.Step that runs after
            // LateUpdate; Unity resumes it once the frame has been rendered.
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= resumeAt && Time.frameCount > yieldFrame;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return Time.frameCount > yieldFrame;
        }

        internal void Advance() {
            while (!done) {
                IEnumerator top = stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch (Exception e) {
                    EngineLoop.Report(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!moved) {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                // A nested routine (also a CustomYieldInstruction such as WWW) runs inside this one until it ends.
                if (nested != null) {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = current;
                yieldFrame = Time.frameCount;
                WaitForSeconds wait = current as WaitForSeconds;
                if (wait != null) resumeAt = Time.time + wait.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        float until = -1f;
        readonly float waitTime;

        public WaitForSecondsRealtime(float time) {
            waitTime = time;
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting {
            get {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    /// <summary>
    /// Only isDone is offered here; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction {
        internal Func<bool> doneCheck;
        public bool isDone { get { return doneCheck == null || doneCheck(); } }
    }
}
