// Stand-in for the PolyMesh plugin: an outline of key points, each edge straight or bent through
// its curve point, triangulated (ear clipping) into the MeshFilter's mesh by BuildMesh.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// BuildMesh uses GetOutline's points as the vertices of the filter's shared mesh, creating a mesh
/// only when none is set. It ear-clips the triangles after reversing the point order when the
/// outline's signed x-y area is negative.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class PolyMesh : MonoBehaviour
{
    public List<Vector3> keyPoints = new List<Vector3>();
    public List<Vector3> curvePoints = new List<Vector3>();
    public List<bool> isCurve = new List<bool>();
    public int curveSegments = 8;

    /// <summary>The outline with each curved edge sampled as a quadratic Bezier.</summary>
    public List<Vector3> GetOutline()
    {
        List<Vector3> pts = new List<Vector3>();
        for (int i = 0; i < keyPoints.Count; i++)
        {
            Vector3 a = keyPoints[i], b = keyPoints[(i + 1) % keyPoints.Count];
            pts.Add(a);
            if (i < isCurve.Count && isCurve[i] && i < curvePoints.Count)
                for (int s = 1; s < curveSegments; s++)
                {
                    float t = (float)s / curveSegments, u = 1f - t;
                    pts.Add(u * u * a + 2f * u * t * curvePoints[i] + t * t * b);
                }
        }
        return pts;
    }

    public void BuildMesh()
    {
        List<Vector3> pts = GetOutline();
        MeshFilter filter = GetComponent<MeshFilter>();
        Mesh mesh = filter.sharedMesh;
        if (mesh == null) { mesh = new Mesh { name = "PolyMesh" }; filter.sharedMesh = mesh; }
        mesh.Clear();
        mesh.vertices = pts.ToArray();
        mesh.triangles = Triangulate(pts);
    }

    static float Cross(Vector3 o, Vector3 a, Vector3 b) { return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x); }

    static int[] Triangulate(List<Vector3> pts)
    {
        List<int> idx = new List<int>();
        for (int i = 0; i < pts.Count; i++) idx.Add(i);
        float area = 0f;
        for (int i = 0; i < pts.Count; i++) area += Cross(Vector3.zero, pts[i], pts[(i + 1) % pts.Count]);
        if (area < 0f) idx.Reverse();
        List<int> tris = new List<int>();
        int guard = 0;
        while (idx.Count > 3 && guard++ < 10000)
        {
            bool clipped = false;
            for (int i = 0; i < idx.Count; i++)
            {
                int a = idx[(i + idx.Count - 1) % idx.Count], b = idx[i], c = idx[(i + 1) % idx.Count];
                if (Cross(pts[a], pts[b], pts[c]) <= 0f) continue;
                bool inside = false;
                foreach (int j in idx)
                {
                    if (j == a || j == b || j == c) continue;
                    if (Cross(pts[a], pts[b], pts[j]) >= 0f && Cross(pts[b], pts[c], pts[j]) >= 0f && Cross(pts[c], pts[a], pts[j]) >= 0f) { inside = true; break; }
                }
                if (inside) continue;
                tris.Add(a); tris.Add(b); tris.Add(c);
                idx.RemoveAt(i);
                clipped = true;
                break;
            }
            if (!clipped) break;
        }
        if (idx.Count == 3) { tris.Add(idx[0]); tris.Add(idx[1]); tris.Add(idx[2]); }
        return tris.ToArray();
    }
}
