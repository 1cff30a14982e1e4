// Stand-in for Unity's 2D colliders: world bounds and OverlapPoint for circle, box and edge
// shapes, following their transform. No physics simulation; Rigidbody2D is a plain holder.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Gives 2D colliders real bounds and point tests taken through their transform, with no
    /// physics step.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public virtual bool OverlapPoint(Vector2 point) { return false; }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        Vector3 Center { get { return transform.TransformPoint(offset); } }
        float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }
        public override Bounds bounds
        {
            get { float r = WorldRadius; return new Bounds(Center, new Vector3(2 * r, 2 * r, 0)); }
        }
        public override bool OverlapPoint(Vector2 point)
        {
            float r = WorldRadius;
            return ((Vector2)Center - point).sqrMagnitude <= r * r;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector2 h = size * 0.5f;
                Bounds b = new Bounds(transform.TransformPoint(offset - h), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(offset + h));
                b.Encapsulate(transform.TransformPoint(offset + new Vector2(h.x, -h.y)));
                b.Encapsulate(transform.TransformPoint(offset + new Vector2(-h.x, h.y)));
                return b;
            }
        }
        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 l = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z)) - (Vector3)offset;
            return Math.Abs(l.x) <= size.x * 0.5f && Math.Abs(l.y) <= size.y * 0.5f;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };

        public override Bounds bounds
        {
            get
            {
                Bounds b = new Bounds(transform.TransformPoint(points[0] + offset), Vector3.zero);
                foreach (Vector2 p in points) b.Encapsulate(transform.TransformPoint(p + offset));
                return b;
            }
        }
        /// <summary>An edge has no inside: only points on the line itself overlap.</summary>
        public override bool OverlapPoint(Vector2 point)
        {
            for (int i = 1; i < points.Length; i++)
            {
                Vector2 a = transform.TransformPoint(points[i - 1] + offset), b = transform.TransformPoint(points[i] + offset);
                Vector2 ab = b - a;
                float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
                if ((a + ab * t - point).sqrMagnitude < 1e-6f) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Empty, unlike Unity's Rigidbody2D: it has no velocity or mass, and nothing ever moves it.
    /// </summary>
    public class Rigidbody2D : Component { }
}
