using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChapterPlanetSecretStars : LittleMissBehaviour {

    public List<ChapterPlanetSecretStar> stars;

    private void Awake() {
        // starIndex counts only levels that have secret nodes, so stars must be listed in level
        // order, one per such level.
        int starIndex = 0;
        for (int i = 0; i != GameState.levelIndexToSecretNodes.Length; i++)
        {
            if (GameState.levelIndexToSecretNodes[i] > 0)
            {
                bool filled = GameState.Instance.HasFoundSecret(i);
                // A secret counts as just found only when arriving from its own level.
                bool justFound = filled && i == GameState.Instance.cameFromLevelIndex;

                stars[starIndex].Setup(filled, justFound);
                starIndex++;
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
