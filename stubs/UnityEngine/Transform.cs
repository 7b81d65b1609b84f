// Stands in for the Unity engine: Transform hierarchy (translation and scale; rotation is only stored) and RectTransform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Vector3 localScaleValue = new Vector3(1, 1, 1);
        Quaternion localRotationValue = new Quaternion { w = 1 };

        internal Transform() { }

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
        /// <summary>
        /// Unlike Unity, where rotation is the world rotation, this is the local value, not
        /// combined with the parent and never applied to positions or scale.
        /// </summary>
        internal Quaternion rotation { get => localRotationValue; set => localRotationValue = value; }

        internal Vector3 lossyScale => parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 position
        {
            get => parentTransform == null
                ? localPositionValue
                : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPositionValue);
            set => localPositionValue = parentTransform == null ? value : Divide(value - parentTransform.position, parentTransform.lossyScale);
        }

        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

        public Transform parent => parentTransform;
        internal Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex()
        {
            if (parentTransform != null) return parentTransform.children.IndexOf(this);
            var i = 0;
            foreach (var g in EngineLoop.objects)
            {
                if (g == gameObject) return i;
                if (!g.destroyed && g.transform.parentTransform == null) i++;
            }
            return 0;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            var pos = position;
            var scale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            localScaleValue = p == null ? scale : Divide(scale, p.lossyScale);
        }

        public void DetachChildren()
        {
            foreach (var c in children.ToArray()) c.SetParent(null);
        }

        // A direct child by name, or a relative path "a/b"; inactive children are found too.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        [Obsolete("FindChild has been deprecated. Use Find instead")]
        public Transform FindChild(string n) => Find(n);

        internal virtual void CopyLocal(Transform src)
        {
            localPositionValue = src.localPositionValue;
            localRotationValue = src.localRotationValue;
            localScaleValue = src.localScaleValue;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Stored apart from localPosition and position here; in Unity, changing anchoredPosition
        /// moves localPosition too.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        internal RectTransform() { }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (!(src is RectTransform r)) return;
            anchoredPosition = r.anchoredPosition;
            sizeDelta = r.sizeDelta;
        }
    }
}
