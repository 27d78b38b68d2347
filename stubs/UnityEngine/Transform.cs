// Stand-in for UnityEngine.Transform (plain replacement of the Unity engine's hierarchy and pose).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> m_Children = new List<Transform>();
        Transform m_Parent;
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        // Hierarchy
        public Transform parent {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays = true) {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            bool wasRoot = m_Parent == null;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            Engine.ParentChanged(gameObject, wasRoot);
            if (worldPositionStays) {
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                rotation = rot;
                position = pos;
            }
            Engine.ActiveChanged(gameObject, wasActive);
        }

        static float Div(float a, float b) {
            return b == 0 ? 0 : a / b;
        }

        public Transform root {
            get {
                var t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }
        /// <summary>
        /// An index outside 0..childCount-1 throws the List's ArgumentOutOfRangeException here,
        /// whereas Unity throws a UnityException for a child index out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return m_Children[index]; }
        /// <summary>
        /// The enumerator walks a copy of the child list taken when enumeration starts, so children
        /// added, removed or reparented during a foreach are not seen; Unity's Transform enumerator
        /// reads childCount and GetChild live on each step.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        public Transform Find(string path) {
            var t = this;
            foreach (var part in path.Split('/')) {
                Transform next = null;
                foreach (var c in t.m_Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        // Local pose
        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        // World pose
        public Vector3 position {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale {
            // Scale is multiplied axis by axis up the parent chain, ignoring rotation, while Unity
            // derives lossyScale from the full world matrix. Under a rotated, non-uniformly scaled
            // parent the two results differ.
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        // Conversions
        public Vector3 TransformPoint(Vector3 p) {
            var w = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return m_Parent == null ? w : m_Parent.TransformPoint(w);
        }

        public Vector3 TransformPoint(float x, float y, float z) {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 p) {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            var l = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(l.x, m_LocalScale.x), Div(l.y, m_LocalScale.y), Div(l.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        // Moves
        public void Translate(Vector3 t, Space relativeTo = Space.Self) {
            position += relativeTo == Space.Self ? TransformDirection(t) : t;
        }

        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 euler, Space relativeTo = Space.Self) {
            var q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) {
            Rotate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d);
        }
    }
}
