/*
 * On Start, rebuilds the mesh of every PolyMesh under this object, clearing each MeshFilter's mesh
 * before calling BuildMesh.
 */
using UnityEngine;

public class BuildAllMeshes : LittleMissBehaviour {
    private bool meshesBuilt = false;

    private void Start() {
        BuildMeshes();
    }

    private void BuildMeshes() {
        meshesBuilt = true;

        PolyMesh[] meshNodes = GetComponentsInChildren<PolyMesh>();

        foreach(PolyMesh meshNode in meshNodes) {
            meshNode.GetComponent<MeshFilter>().mesh = null;
            meshNode.BuildMesh();
        }
    }
}
