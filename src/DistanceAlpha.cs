/*
 * Fades sprites and texts in as the nearest tree branch comes close: the alpha factor is 1 at
 * distFullOpaque or nearer, 0 at distFullTransparent or farther, and linear in between. Once a
 * branch reaches distFullOpaque, the component disables itself and leaves everything at full
 * default alpha.
 */
using UnityEngine;

public class DistanceAlpha : LittleMissBehaviour {

    private const int MAX_ROUND_ROBIN_SIZE = 10;

    public float distFullTransparent = 10f;
    public float distFullOpaque = 6f;

    public SpriteRenderer[] sprites;
    public TextMesh[] texts;

    private static int roundRobinSize;

    private static int numInstances = 0;
    private int id;

    private int roundRobinID;

    private float[] defaultSpriteAlphas;

    private Color color;

    private void Awake() {
        id = numInstances;
        numInstances++;

        // Instances share up to ten update slots; with three instances the size is 3 and each
        // updates every third frame, and from the eleventh instance on, instances share slots.
        roundRobinID = id % MAX_ROUND_ROBIN_SIZE;
        roundRobinSize = Mathf.Min(numInstances, MAX_ROUND_ROBIN_SIZE);

        defaultSpriteAlphas = new float[sprites.Length];
        // Sprite alphas are stored so that SetAlpha scales each one rather than overwriting it;
        // text alphas are set directly.
        for(int i=0; i<defaultSpriteAlphas.Length; i++) {
            defaultSpriteAlphas[i] = sprites[i].color.a;
        }
    }

    public bool IsRoundRobinTurn() {
        return (Time.frameCount % roundRobinSize == roundRobinID);
    }

    private void Update() {
        if (!IsRoundRobinTurn()) {
            return;
        }

        float minDistSq = float.MaxValue;

        for (int i=0; i<GameState.Instance.trees.Count; i++) {
            Tree tree = GameState.Instance.trees[i];
            for(int j=0; j<tree.GetTreeBranches().Length; j++) {
                TreeBranch branch = tree.GetTreeBranches()[j];
                // A null entry ends the scan of that tree's branches.
                if (branch == null) {
                    break;
                }

                float curDistSq = branch.GetDistSq(transform.position);
                if (curDistSq < minDistSq) {
                    minDistSq = curDistSq;
                }
            }
        }

        float minDist = Mathf.Sqrt(minDistSq);

        // With 6 and 10, a branch 8 units away gives 0.5; with no branches at all, the distance
        // stays huge and alpha is 0.
        float p = 1 - Mathf.InverseLerp(distFullOpaque, distFullTransparent, minDist);

        SetAlpha(p);

        if (minDist <= distFullOpaque) {
            enabled = false;
        }
    }

    private void SetAlpha(float alpha) {
        for (int i=0; i<sprites.Length; i++) {
            color = sprites[i].color;
            color.a = alpha*defaultSpriteAlphas[i];
            sprites[i].color = color;
        }

        for (int i=0; i<texts.Length; i++) {
            color = texts[i].color;
            color.a = alpha;
            texts[i].color = color;
        }
    }
}
