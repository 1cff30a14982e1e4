// Stand-in for Unity's Transform and RectTransform: a parent/child hierarchy with local position,
// rotation and scale, world values composed from the parents (cached until something above
// changes), conversions between the spaces, and re-parenting that keeps the world pose.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        // cached world affine map: p -> wPos + c0 * p.x + c1 * p.y + c2 * p.z
        [NonSerialized] bool dirty = true;
        [NonSerialized] Vector3 wPos, c0, c1, c2;
        [NonSerialized] Quaternion wRot;

        internal Transform() { }

        internal void CopyPoseFrom(Transform t)
        {
            m_LocalPosition = t.m_LocalPosition;
            m_LocalRotation = t.m_LocalRotation;
            m_LocalScale = t.m_LocalScale;
            m_Parent = t.m_Parent;
            if (m_Parent != null) m_Parent.children[m_Parent.children.IndexOf(t)] = this;
            children.AddRange(t.children);
            foreach (Transform c in children) c.m_Parent = this;
            MarkDirty();
        }

        void MarkDirty()
        {
            if (dirty) return;
            dirty = true;
            for (int i = 0; i < children.Count; i++) children[i].MarkDirty();
        }

        void Clean()
        {
            if (!dirty) return;
            Vector3 l0 = m_LocalRotation * new Vector3(m_LocalScale.x, 0, 0);
            Vector3 l1 = m_LocalRotation * new Vector3(0, m_LocalScale.y, 0);
            Vector3 l2 = m_LocalRotation * new Vector3(0, 0, m_LocalScale.z);
            if (m_Parent == null)
            {
                wPos = m_LocalPosition; c0 = l0; c1 = l1; c2 = l2; wRot = m_LocalRotation;
            }
            else
            {
                Transform p = m_Parent;
                p.Clean();
                wPos = p.Apply(m_LocalPosition);
                c0 = p.Linear(l0); c1 = p.Linear(l1); c2 = p.Linear(l2);
                wRot = p.wRot * m_LocalRotation;
            }
            dirty = false;
        }

        Vector3 Linear(Vector3 v) { return c0 * v.x + c1 * v.y + c2 * v.z; }
        Vector3 Apply(Vector3 v) { return wPos + c0 * v.x + c1 * v.y + c2 * v.z; }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == m_Parent) return;
            if (newParent != null && newParent.IsChildOf(this))
            {
                Debug.LogError("Can't parent " + name + " under its own child " + newParent.name + ".");
                return;
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_Parent != null) m_Parent.children.Remove(this);
            m_Parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                if (newParent.gameObject.isAsset) gameObject.isAsset = true;
            }
            dirty = false;
            MarkDirty();
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (gameObject.InScene && wasActive != gameObject.activeInHierarchy)
                StandIn.Runtime.ActivationChanged(gameObject, !wasActive);
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; MarkDirty(); } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; MarkDirty(); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; MarkDirty(); } }
        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { Clean(); return wPos; }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { Clean(); return wRot; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }
        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }


        public Vector3 TransformPoint(Vector3 p) { Clean(); return Apply(p); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
        }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(Vector3 t, Space space) { position += space == Space.Self ? TransformDirection(t) : t; }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t != null; t = t.m_Parent) if (t == ancestor) return true;
            return false;
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        /// <summary>
        /// Walks a copy of the child list, so children added or re-parented during a foreach do not
        /// change what is visited. Unity's enumerator reads the live list by index through
        /// GetChild.
        /// </summary>
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
    }

    /// <summary>UI transform: a rectangle of sizeDelta around the pivot; anchoredPosition is the
    /// local x and y (anchors at the parent's centre).</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // A null corners array, or one shorter than four, throws here. Unity logs an error and
            // returns without writing.
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }
    }
}
