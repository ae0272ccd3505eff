// Stand-in for the Unity engine's GameObject (not Unity's code): components, active flags, look-ups,
// SendMessage and Find. Scripts on a live object get Awake/OnEnable as soon as it is active (see EngineHost).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>activeSelf; prefab: made inside EngineHost.BuildPrefab (scripts never run);
        /// keep: survives scene loads.</summary>
        internal bool self = true, prefab, keep;

        public Transform transform { get; private set; }
        /// <summary>
        /// Any string can be set as the tag in this stub, while Unity throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            prefab = EngineHost.buildingPrefab;
            transform = new Transform();
            Attach(transform);
            if (!prefab) EngineHost.roots.Add(this);
            foreach (var type in components) AddComponent(type);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public bool activeSelf { get { return self; } }
        public bool activeInHierarchy { get { return self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            EngineHost.Sync(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform = transform.BecomeRect();
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components) if (c is T) found.Add((T)(object)c);
            return found.ToArray();
        }

        /// <summary>This object first, then its children depth first; inactive objects skipped unless asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T) found.Add((T)(object)c);
            foreach (var child in t.children) Collect(child, includeInactive, found);
        }

        /// <summary>This object, then its parents; inactive objects skipped.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>Calls every method of that name (private too, none or one parameter) on this object's scripts.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            // An inactive object still gets the message in this stub, while Unity sends no message
            // to inactive objects.
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo found = null;
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == methodName && m.GetParameters().Length <= 1) { found = m; break; }
                    if (found == null) continue;
                    received = true;
                    EngineHost.Invoke(c, found, found.GetParameters().Length == 0 ? null : new[] { value });
                    break;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        /// <summary>An active object by name, or by path from a root ("a/b").</summary>
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var root in EngineHost.roots.ToArray())
            {
                if (parts.Length == 2)
                {
                    if (root.name != parts[0]) continue;
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else
                {
                    var found = FindActive(root.transform, name);
                    if (found != null) return found;
                }
            }
            return null;
        }

        static GameObject FindActive(Transform t, string name)
        {
            if (!t.gameObject.activeInHierarchy) return null;
            if (t.name == name) return t.gameObject;
            foreach (var child in t.children)
            {
                var found = FindActive(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
