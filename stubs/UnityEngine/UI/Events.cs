// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent, UnityAction) and
// UnityEngine.EventSystems (IPointerDownHandler, PointerEventData), not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// Persistent calls (what a scene file wires; the host adds them with AddPersistentListener) are
    /// serialized, so Instantiate copies them pointed at the copied objects; runtime listeners are not.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        [Serializable]
        class PersistentCall
        {
            public Object target;
            public string methodName;
        }

        [SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }

        public void RemoveAllListeners() { calls.Clear(); }

        /// <summary>Host-facing (the scene's wiring): <paramref name="call"/> must be a method of an engine object.</summary>
        public void AddPersistentListener(UnityAction call)
        {
            persistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
        }

        public void Invoke()
        {
            foreach (var p in persistentCalls.ToArray())
                if (p.target) ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), p.target, p.methodName))();
            foreach (var call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    /// <summary>The press handed to OnPointerDown (the scripts read nothing from it).</summary>
    public class PointerEventData { }
}
