/*
 * Adds a PolyMesh to this object and fills it with a tapered outline, one unit tall, one unit wide
 * at the bottom and 0.85 at the top, then builds the mesh.
 */
using UnityEngine;

public class TreeBranchMesh : LittleMissBehaviour {

    const float width = 1f;
    const float height = 1f;
    const int subdivisions = 4;

    public TreeBranch thisBranch;

    private float topWidth = 0.85f;

    private PolyMesh polyMesh;

	void Start () {
        polyMesh = gameObject.AddComponent<PolyMesh>();

        // The starting outline, in order, is top-right, bottom-right, bottom-left, top-left.
        polyMesh.keyPoints.Add(new Vector3(topWidth * 0.5f, 1f, 0f));
        polyMesh.keyPoints.Add(new Vector3(0.5f, 0f, 0f));
        polyMesh.keyPoints.Add(new Vector3(-0.5f, 0f, 0f));
        polyMesh.keyPoints.Add(new Vector3(-topWidth * 0.5f, 1f, 0f));

        // isCurve holds one flag per key point, kept at the same indices.
        polyMesh.isCurve.Add(false);
        polyMesh.isCurve.Add(false);
        polyMesh.isCurve.Add(false);
        polyMesh.isCurve.Add(false);

        for (int i = 1; i < subdivisions; i++)
        {
            // For i = 1 this gives width Mathf.Lerp(1, 0.85, 0.25) = 0.9625 at height 0.25.
            float currWidth = Mathf.Lerp(width, topWidth, i / (float)subdivisions);
            float currHeight = i * height * 0.25f;

            // Left points go just before top-left and right points just after top-right, so the
            // outline stays in order and ends with ten points.
            int insertIndex0 = polyMesh.keyPoints.Count - 1;
            int insertIndex1 = 1;

            polyMesh.keyPoints.Insert(insertIndex0, new Vector3(-currWidth * 0.5f, currHeight, 0f));
            polyMesh.keyPoints.Insert(insertIndex1, new Vector3(currWidth * 0.5f, currHeight, 0f));

            polyMesh.isCurve.Insert(insertIndex0, false);
            polyMesh.isCurve.Insert(insertIndex1, false);
        }

        polyMesh.BuildMesh();
	}
}
