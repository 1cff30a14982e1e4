/*
 * Once this level has three plants, hides the plant tutorial; the flag makes this happen only
 * once.
 */
using UnityEngine;

public class Level51 : LittleMissBehaviour {
    private void Update()
    {
        if (LevelState.Instance.numPlantsThisLevel >= 3 && !LevelState.Instance.isTutorialTreenglish) {
            LevelState.Instance.isTutorialTreenglish = true;
            GameGUI.Instance.HidePlantTutorial();
        }
    }
}
