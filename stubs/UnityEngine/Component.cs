// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour and coroutines (Coroutine,
// YieldInstruction, WaitForSeconds, CustomYieldInstruction, AsyncOperation), not Unity's code.
// A coroutine may yield: null (next frame), WaitForSeconds (game time), another IEnumerator (run nested;
// CustomYieldInstruction is one: it waits while keepWaiting, which WWW implements), a Coroutine (until it
// ends) or an AsyncOperation (until isDone).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObject.SendMessage(methodName, value, options);
        }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                (this as MonoBehaviour)?.Sync();
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>awoken: Awake ran; live: OnEnable ran (and OnDisable not since); started: Start ran.</summary>
        internal bool awoken, live, started;

        /// <summary>Brings the script in line with its object: Awake the first time it is active, then
        /// OnEnable/OnDisable as it becomes active and enabled or not. Prefabs and objects still being built
        /// wait.</summary>
        internal void Sync()
        {
            var go = gameObject;
            if (destroyed || go.destroyed || go.prefab || EngineHost.building) return;
            if (!awoken && go.activeInHierarchy)
            {
                awoken = true;
                EngineHost.Call(this, "Awake");
            }
            bool want = !destroyed && enabledFlag && go.activeInHierarchy;
            if (want && !live)
            {
                live = true;
                EngineHost.behaviours.Add(this);
                EngineHost.Call(this, "OnEnable");
            }
            else if (!want && live)
            {
                live = false;
                EngineHost.behaviours.Remove(this);
                EngineHost.Call(this, "OnDisable");
            }
            if (!go.activeInHierarchy) StopAllCoroutines();
        }

        /// <summary>Destroyed: OnDisable, OnDestroy, coroutines stopped.</summary>
        internal void Kill()
        {
            if (live)
            {
                live = false;
                EngineHost.behaviours.Remove(this);
                EngineHost.Call(this, "OnDisable");
            }
            if (awoken) EngineHost.Call(this, "OnDestroy");
            StopAllCoroutines();
        }

        /// <summary>Runs to the first yield at once; null when the object is inactive, as in the engine.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineHost.coroutines) if (c.owner == this && c.routine == routine) c.done = true;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost.coroutines) if (c.owner == this) c.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits while keepWaiting (WWW derives from it). Run as a nested enumerator.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        internal string sceneName;

        /// <summary>One that is already done.</summary>
        internal static AsyncOperation Done() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        int yieldFrame;
        double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        /// <summary>Whether what it last yielded is over (never in the frame it yielded).</summary>
        internal bool Ready()
        {
            if (done || Time.frameCount <= yieldFrame) return false;
            if (waitingFor is WaitForSeconds) return Time.now + 1e-6 >= resumeAt;
            if (waitingFor is Coroutine) return ((Coroutine)waitingFor).done;
            if (waitingFor is AsyncOperation) return ((AsyncOperation)waitingFor).isDone;
            return true;
        }

        /// <summary>Runs to the next yield (nested enumerators first); an exception is logged and ends it.</summary>
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { EngineHost.Log(e); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                waitingFor = top.Current;
                if (waitingFor is IEnumerator)
                {
                    stack.Push((IEnumerator)waitingFor);
                    continue;
                }
                // Started between frames (by the host), the next frame counts as the next one.
                yieldFrame = EngineHost.inFrame ? Time.frameCount : Time.frameCount - 1;
                if (waitingFor is WaitForSeconds) resumeAt = Time.now + ((WaitForSeconds)waitingFor).seconds;
                return;
            }
        }
    }
}
