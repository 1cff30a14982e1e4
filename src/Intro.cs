/*
 * Runs the scripted beats of this level. After the first planting comes a 2 s pause and then the
 * prune tutorial. Once the level is won, the first tree spends 100 energy and the horizon sprites
 * fade in from transparent over 5 s. Each plant signal zooms the camera.
 */
using UnityEngine;
using System.Collections;

public class Intro : LittleMissBehaviour {
    public SpriteRenderer horizonSprite;
    public SpriteRenderer horizonTopSprite;
    private int numPlants;

    private IEnumerator Start () {
        while (!GameState.Instance.player.plantedTree)
            yield return null;

        yield return new WaitForSeconds(2f);

        LevelState.Instance.isTutorialPrune = true;
        GameGUI.Instance.TutorialPrune();

        while (!LevelState.Instance.HasWonLevel())
            yield return null;

        GameState.Instance.trees[0].UseEnergy(100);

        horizonSprite.gameObject.SetActive(true);
        GameState.Instance.ColorFrom(horizonSprite.gameObject, Util.SetAlpha(horizonSprite.color, 0f), 5f);
        GameState.Instance.ColorFrom(horizonTopSprite.gameObject, Util.SetAlpha(horizonTopSprite.color, 0f), 5f);
    }

    [Signal]
    private void ZoomOnPlant()
    {
        // From the second plant on, the running camera tween is cancelled and the smart camera is
        // turned back on before the zoom.
        if (numPlants > 0) {
            LeanTween.cancel(LevelState.Instance.camController.gameObject);
            LevelState.Instance.allowSmartCam = true;
        }
        
        StartCoroutine(ZoomOnPlant_Internal());
        ++numPlants;
    }

    private IEnumerator ZoomOnPlant_Internal()
    {
        yield return new WaitForSeconds(0.75f);
        LevelState.Instance.camController.ZoomCameraOverTime(2f, 8f);
    }
}
