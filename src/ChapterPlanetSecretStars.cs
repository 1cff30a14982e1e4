using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChapterPlanetSecretStars : LittleMissBehaviour {

    public List<ChapterPlanetSecretStar> stars;

    private void Awake() {
        // k counts only levels that have secret nodes, so stars must be listed in level order, one
        // per such level.
        int k = 0;
        for (int i = 0; i != GameState.levelIndexToSecretNodes.Length; i++)
        {
            int levelIndex = i;

            if (GameState.levelIndexToSecretNodes[i] > 0)
            {
                bool filled = GameState.Instance.HasFoundSecret(i);
                // A secret counts as just found only when arriving from its own level.
                bool justFound = filled && levelIndex == GameState.Instance.cameFromLevelIndex;

                stars[k].Setup(filled, justFound);
                k++;
            }
        }
    }

    private IEnumerator Start() {
        // The sound plays only when the constellation is shown, the title is not, and every secret
        // is found.
        if (!GameState.showTitle && GameState.showConstellation && GameState.Instance.HasFoundAllSecrets()) {
            yield return new WaitForSeconds(1.1f);
            audio.Play();
        }
    }
}
