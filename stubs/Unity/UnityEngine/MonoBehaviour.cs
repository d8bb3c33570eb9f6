// Stand-in for UnityEngine.MonoBehaviour: coroutines, Invoke, and the life-cycle state the player drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken, m_started, m_onEnableCalled, m_needsFill;
        // what the last OnGUI pass drew, and the GUI buttons the next pass reports clicked
        [NonSerialized] internal List<string> m_guiDrawn, m_guiClicks;

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, null);
            Player.Coroutines.Add(co);
            co.Step(Coroutine.Phase.Start);
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Life.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var co = StartCoroutine(e);
            if (co != null) co.methodName = methodName;
            return co;
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Player.Coroutines.Where(c => c.owner == this && c.root == routine)) c.done = true; }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Player.Coroutines.Where(c => c.owner == this && c.methodName == methodName)) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Player.Coroutines.Where(c => c.owner == this)) c.done = true; }

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => AddInvoke(methodName, time, repeatRate);
        void AddInvoke(string methodName, float time, float repeat)
        {
            var m = Life.FindMethod(GetType(), methodName, 0);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
            var self = this;
            Player.Timer timer = null;
            timer = new Player.Timer
            {
                owner = this, method = methodName, at = Time.time + Math.Max(0, time),
                action = () =>
                {
                    if (repeat > 0) { timer.at += Math.Max(repeat, 0.001f); Player.Timers.Add(timer); }
                    Life.Call(self, m, null);
                }
            };
            Player.Timers.Add(timer);
        }
        public void CancelInvoke() => Player.Timers.RemoveAll(t => t.owner == this);
        public void CancelInvoke(string methodName) => Player.Timers.RemoveAll(t => t.owner == this && t.method == methodName);
        public bool IsInvoking() => Player.Timers.Any(t => t.owner == this && t.method != null);
        public bool IsInvoking(string methodName) => Player.Timers.Any(t => t.owner == this && t.method == methodName);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Start, Fixed, Update, EndOfFrame }
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal string methodName;
        internal bool done;
        readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        object waitingOn;
        int yieldFrame, yieldFixed;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            this.owner = owner; root = routine; methodName = name; stack.Push(routine);
        }

        bool Ready(Phase phase)
        {
            switch (waitingOn)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed && Player.FixedSteps > yieldFixed;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= resumeAt;
                // Unlike Unity, where a coroutine waiting on another goes on as soon as the other
                // ends, here it goes on only in an Update phase after the other is done. So an
                // inner coroutine that ends in a fixed step or at end of frame lets the outer one
                // resume in the next Update.
                case Coroutine c: return phase == Phase.Update && c.done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && Time.frameCount > yieldFrame;
            }
        }

        internal void Step(Phase phase)
        {
            if (done) return;
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (phase != Phase.Start && !Ready(phase)) return;
            waitingOn = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator inner) { stack.Push(inner); continue; }
                if (cur is Coroutine c && c.done) continue;
                waitingOn = cur;
                yieldFrame = Time.frameCount;
                yieldFixed = Player.FixedSteps;
                if (cur is WaitForSeconds w) resumeAt = Time.time + w.m_Seconds;
                return;
            }
            done = true;
        }
    }
}
