// Stand-in for the Unity engine's Object (not Unity's code): names, "destroyed equals null", Instantiate
// (a deep copy of a whole object tree, as the engine's serializer makes it), Destroy, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives the bare name here, while Unity's ToString adds the type in brackets, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Copy(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Copy(original, parent, false, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return Copy(original, parent, worldPositionStays, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Copy(original, null, false, t => { t.position = position; t.rotation = rotation; });
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Copy(original, parent, true, t => { t.position = position; t.rotation = rotation; });
        }
        public static Object Instantiate(Object original) { return Instantiate<Object>(original); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate<Object>(original, position, rotation); }

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj) EngineHost.pendingDestroy.Add(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }

        /// <summary>The object's whole tree survives scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            Transform t = go.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keep = true;
        }

        /// <summary>
        /// Copies the tree of <paramref name="original"/> (a GameObject or a component): new objects with the
        /// same names and active flags, components made fresh, then their serialized fields copied with
        /// references into the tree pointed at the copies. Awake/OnEnable run once the copy is placed.
        /// </summary>
        static T Copy<T>(T original, Transform parent, bool worldPositionStays, Action<Transform> place) where T : Object
        {
            // Only GameObjects and components can be copied in this stub, and any other Object,
            // such as a ScriptableObject, throws as if null, while Unity clones it.
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasBuilding = EngineHost.building;
            EngineHost.building = true;
            GameObject copy;
            try
            {
                copy = CopyTree(source, map);
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform))
                        CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                if (place != null) place(copy.transform);
                if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            }
            finally { EngineHost.building = wasBuilding; }
            EngineHost.Sync(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            // Every copy keeps the source's exact name, the top one too, while Unity appends
            // "(Clone)" to the top copy's name.
            var go = new GameObject(source.name);
            go.self = source.self;
            if (source.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            Transform from = source.transform, to = go.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = go;
            map[from] = to;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(made);
                if (c is Behaviour) ((Behaviour)made).enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = made;
            }
            foreach (var child in from.children)
                CopyTree(child.gameObject, map).transform.SetParentRaw(to);
            return go;
        }

        static readonly Type[] bases = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object), typeof(object) };

        /// <summary>The engine's serialized fields: public or [SerializeField], not static, readonly or
        /// [NonSerialized]. The engine's own components (this assembly) keep all their fields.</summary>
        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; Array.IndexOf(bases, t) < 0; t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && !f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) continue;
                    object value;
                    if (CopyValue(f.GetValue(from), map, depth, out value)) f.SetValue(to, value);
                }
            }
        }

        /// <summary>False for what the engine does not serialize (the field keeps its initial value).</summary>
        static bool CopyValue(object v, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            // A null stays null here, while Unity fills a null field of a [Serializable] class
            // type with a new default instance when it copies.
            if (v == null || v is string) return true;
            object mapped;
            if (v is Object) { if (map.TryGetValue(v, out mapped)) result = mapped; return true; }
            Type t = v.GetType();
            // Every struct is copied whole here, [Serializable] or not, while Unity skips custom
            // structs that lack that attribute.
            if (t.IsValueType) return true;
            if (v is Delegate || depth > 7) return false;
            // Arrays of arrays, and below, lists of lists, are copied too, while Unity serializes
            // neither.
            if (v is Array)
            {
                var a = (Array)v;
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    if (!CopyValue(a.GetValue(i), map, depth + 1, out mapped)) return false;
                    copy.SetValue(mapped, i);
                }
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                {
                    if (!CopyValue(item, map, depth + 1, out mapped)) return false;
                    list.Add(mapped);
                }
                result = list;
                return true;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            // The copy takes the value's runtime type, so a subclass in a base-typed field
            // survives, while Unity without [SerializeReference] rebuilds it as the declared type.
            result = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, result, t, map, depth + 1);
            return true;
        }
    }
}
