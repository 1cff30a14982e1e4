/*
 * Runs the ending level. Start sets the camera size, plays the time-lapse cutscene only if its
 * group is active, and then starts Level. Level shows the tree and waits for the first star to be
 * touched. It then polls the cached tree bounds until the tree passes heights 5 and 15, and after
 * that zooms out, locks input and turns on the end credits. Update shares state with Level through
 * reachedTop and LevelState flags. Once the star is touched it feeds energy to the first tree, and
 * it brings back a backup zone if the tree is lost.
 */
using UnityEngine;
using System.Collections;

public class PostCiv : LittleMissBehaviour {

	public TimeLapse timeLapse;
	public GameObject timeLapseGroup;
	public GameObject levelGroup;
	public ParticleSystem windEffect;
	public ParticleSystem windEffectLevel;
	public EndCredits endCredits;
	public GameObject buildingsGroup;
	public Tree tree;
	public ParticleSystem timelapseSmoke;
	public ParticleSystem smogEffect;
	public Zone backupZone;
	public GameObject firstStar;
	public CameraFocusPoint firstStarFocusPoint;

	bool reachedTop;
	float defaultCamSize;

	// Use this for initialization
	IEnumerator Start () {
		// HACK
		Camera.main.orthographicSize = defaultCamSize = GameState.Instance.IsWidescreen() ? 17 : Camera.main.orthographicSize;

		if(timeLapseGroup.activeInHierarchy){
			// Waiting here keeps Level from starting until the cutscene's final zoom and music cue
			// have run.
			yield return StartCoroutine(Cutscene());
		}

		StartCoroutine(Level());
	}

	IEnumerator Cutscene(){
		LevelState.Instance.starsScore.ToggleMarkers(false);

		Music.Instance.FadeOut(3);

		CameraController.FadeInCamera(8);

		timeLapse.Play();
		LevelState.Instance.camController.ZoomCameraTowardsOverTime(new Vector3(-35, 0, 0), 10, 15, false);

		yield return new WaitForEndOfFrame();

		// HACK
		backupZone.gameObject.SetActive(false);

		yield return new WaitForSeconds(14);

		windEffect.gameObject.SetActive(true);
		yield return new WaitForSeconds(2.0f);

		LevelState.Instance.camController.ZoomCameraTowardsOverTime(new Vector3(0, 0, -10), defaultCamSize, 5, false);
		Music.Instance.PlayEndingMusic();
		yield return new WaitForSeconds(4);
	}

	IEnumerator Level(){
		tree.gameObject.SetActive(true);
		GameState.Instance.player.plantedTree = true;
		yield return new WaitForSeconds(7);

		buildingsGroup.SetActive(false);

		firstStarFocusPoint.isActive = true;
		LeanTween.moveLocalY(firstStar, 3.5f, 14).setEase(LeanTweenType.easeInOutSine);

		windEffect.gameObject.SetActive(false);

		// Level
		yield return new WaitForSeconds(5);
		LevelState.Instance.camController.SetDefaults(3.5f, new Vector3(0, -2.0f, 0));
		yield return new WaitForSeconds(2);
		LevelState.Instance.StopCutscene();

		yield return new WaitForSeconds(1);

		// This is checked once per frame. Update clears the flag when the tree is lost, so the
		// player must touch the star again.
		while(!LevelState.Instance.postCivTouchedFirstStar){
			yield return null;
		}

		LevelState.Instance.allowManualPanZoom = false;
		LevelState.Instance.camController.StartSmartCam(false);
		Bounds bounds;
		do {
			// Each poll reads the cached bounds and then waits 0.1 seconds, so the height is
			// checked about ten times a second. The first loop waits for the top of the tree to
			// reach y 5, and the second loop waits for y 15.
			bounds = GameState.Instance.GetCachedTotalTreeBounds(); yield return new WaitForSeconds(0.1f);
		} while(bounds.max.y < 5);
		yield return new WaitForSeconds(1);

		do {
			bounds = GameState.Instance.GetCachedTotalTreeBounds(); yield return new WaitForSeconds(0.1f);
		} while(bounds.max.y < 15);
		// Once reachedTop is set, Update keeps giving the tree energy even if the star flag is
		// cleared later.
		reachedTop = true;
		timelapseSmoke.Stop();

		StartCoroutine(FadeWindOut());

		// Cutscene
		LevelState.Instance.camController.ZoomCameraTowardsOverTime(new Vector3(0, 15, 0), 20, 15, false);
		LevelState.Instance.allowManualPanZoom = false;
		LevelState.Instance.allowSmartCam = false;
		GameState.Instance.player.disablePruningBranches = true;


		yield return new WaitForSeconds(6);

		LevelState.Instance.StartCutscene();
		yield return new WaitForSeconds(6);

		smogEffect.Stop();


		GameState.Instance.UpdateLevelState();
		endCredits.gameObject.SetActive(true);
	}

	IEnumerator FadeWindOut(){
		iTween.AudioTo(windEffectLevel.gameObject, iTween.Hash("volume", 0.0f, "easetype", iTween.EaseType.easeInQuad, "time", 6.0f));
		iTween.ValueTo(windEffectLevel.gameObject,iTween.Hash("from",4.0f,"to",0.0f,"time",6.0f,"easetype",iTween.EaseType.easeInQuad,"onupdate","TweenEmissionRate","onupdatetarget",gameObject));

		yield return new WaitForSeconds(6);

		windEffectLevel.Stop();
	}

	void TweenEmissionRate(float val){
		windEffectLevel.emissionRate = val;
	}

	void Update(){
		// HACK: If they somehow lose the whole tree early, give them backups
		if(tree == null && !backupZone.gameObject.activeInHierarchy){
			LevelState.Instance.postCivTouchedFirstStar = false;
			LevelState.Instance.lostLevel = true;
			backupZone.gameObject.SetActive(true);
			GameGUI.Instance.ToggleZones(true, true, 1.5f);
		}

		if(GameState.Instance.trees.Count > 0){
			if(reachedTop){
				// Both branches add 0.1 energy per second to the first tree only. Multiplying by
				// deltaTime keeps the rate the same at any frame rate.
				GameState.Instance.trees[0].AddEnergy(0.1f * Time.deltaTime, false);
			} else if(LevelState.Instance.postCivTouchedFirstStar){
				GameState.Instance.trees[0].AddEnergy(0.1f * Time.deltaTime, false);
			}
		}

		if(LevelState.Instance.lostLevel){
			LevelState.Instance.allowManualPanZoom = true;
		}
	}
}
