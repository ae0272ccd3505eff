// Stand-in for the Unity engine's Transform and RectTransform (not Unity's code): the hierarchy, local
// position/scale, and world position through the parents' positions and scales (rotations are kept as
// data, not applied). Nothing is laid out: a RectTransform is a Transform under another name.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// Unity's rotation is the world rotation, combined through the parents; here it is the
        /// local rotation, whatever the parents hold.
        /// </summary>
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

        public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }

        public Vector3 position
        {
            // Unity also turns the local offset by the parent's rotation; here only the parent's
            // scale is applied. For example, a parent at (1, 0, 0) with lossyScale (2, 2, 1) puts
            // a local (1, 1, 0) at world (3, 2, 0).
            get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
            set { localPosition = parent == null ? value : Divide(value - parent.position, parent.lossyScale); }
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public void SetParent(Transform p) { SetParent(p, true); }

        /// <summary>A parent inside this object's own tree is refused and logged.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; t != null; t = t.parent)
                if (t == this)
                {
                    Debug.LogWarning("Cannot set the parent of '" + name + "' to '" + p.name + "': it would be its own ancestor.");
                    return;
                }
            Vector3 world = position, worldScale = lossyScale;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                localScale = p == null ? worldScale : Divide(worldScale, p.lossyScale);
                position = world;
            }
            EngineHost.Sync(gameObject);
        }

        internal void SetParentRaw(Transform p)
        {
            Detach();
            parentTransform = p;
            if (p != null) p.children.Add(this);
            else if (!gameObject.prefab) EngineHost.roots.Add(gameObject);
        }

        internal void Detach()
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            else EngineHost.roots.Remove(gameObject);
            parentTransform = null;
        }

        /// <summary>By child names, "a/b" going down; inactive children are found too.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string path) { return Find(path); }

        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An index out of range raises the list's ArgumentOutOfRangeException here; Unity reports
        /// "Transform child out of bounds" instead.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        /// <summary>AddComponent(RectTransform): this transform's place, values and children move to a new one.</summary>
        internal RectTransform BecomeRect()
        {
            var r = new RectTransform { localPosition = localPosition, localScale = localScale, localRotation = localRotation };
            r.gameObject = gameObject;
            gameObject.components[gameObject.components.IndexOf(this)] = r;
            r.parentTransform = parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = r;
            foreach (var child in children) child.parentTransform = r;
            r.children.AddRange(children);
            children.Clear();
            destroyed = true;
            return r;
        }
    }

    /// <summary>
    /// There are no anchors, pivot, sizeDelta or rect here, unlike Unity's RectTransform, so UI
    /// layout values set by scripts have no effect.
    /// </summary>
    public class RectTransform : Transform { }
}
