/*
 * Plays a scripted teaser. Start raises anti-aliasing, sets the ground height and hides the title.
 * Play then runs the shots in order, starting from the first shot that is already active. The
 * second shot runs the rest of the sequence on hard-coded waits. It starts side coroutines for
 * wind, buildings, clouds, smoke, comets and camera zoom, each timed from its own start, and ends
 * by quitting the application.
 */
using UnityEngine;
using System.Collections;

public class Teaser : LittleMissBehaviour {

	public GameObject[] shots;
	public ParticleSystem windEffect;
	public GameObject tree;
	public GameObject sun;
	public SpriteRenderer badNode, shadow;
	public BadIntroSound badIntroSound;

	public TimeLapse timeLapse;

	public CanvasGroup websiteGroup, comingSoonGroup;

	public Transform shadowPivot, shadowPivotFinal;

	public AudioClip titleClip;

	public SplineSwipe swipeLeft,swipeRight;

	public SpriteRenderer titleSprite;

	public AnimationCurve zoomCurve;

	public Transform buildingLeft,buildingRight,buildingRightUpper;

	public UnityEngine.UI.Text clockText;

	public ParticleSystem cloudsEffect;
	public ParticleSystem smokeEffect1,smokeEffect2;

	public SpriteRenderer easterEggSprite;

	public GameObject comet1,comet2,comet3;

	// Use this for initialization
	void Start () {
		// Makes things look really nice, but super slow down
		QualitySettings.antiAliasing = 4;


		LevelState.Instance.groundPosY = tree.transform.position.y;

		titleSprite.enabled = false;

		Play();
	}

    void Update(){
        // The format pads to two digits on each side of the point, so 7.25 seconds shows as 07.25.
        clockText.text = Time.timeSinceLevelLoad.ToString("00.00");
    }

    [SignalAttribute]
	void Play(){
		StartCoroutine(Play_Internal());
	}

	IEnumerator Play_Internal () {
		// Each entry is the wait after the shot with the same index.
		float[] shotTimes = new float[]{5,5};

		CameraController.FadeInCamera(4);

		bool foundActiveShot = false;
		for(int i=0; i<shots.Length; i++){
			// Inactive shots are skipped only until the first active one is found. Every later
			// shot plays, because PlayShot turns it on. For example, if shot 0 is off and shot 1
			// is on, only shot 1 plays.
			if(!foundActiveShot && !shots[i].activeInHierarchy){
				continue;
			}

			foundActiveShot = true;
			yield return StartCoroutine(PlayShot(shots[i],shotTimes[i]));
		}
	}

	void TweenEmissionRate(float val){
		windEffect.emissionRate = val;
	}

	IEnumerator PlayShot(GameObject shot, float time){
		shot.SetActive(true);

		LevelState.Instance.SetupCamController();

		if(shot == shots[0]){
			LevelState.Instance.camController.ZoomCameraOverTime(3.1f,time+1);
		}
		else if(shot == shots[1])
		{
            // FadeWindOut fades this object's audio, so the 8-second fade starts from the volume
            // set here.
            audio.volume = 0.8f;

			yield return new WaitForSeconds(0.5f);
			LeanTween.moveLocalY(LevelState.Instance.camController.gameObject, -2.5f, 6).setEase(LeanTweenType.easeInOutQuad);
			LeanTween.moveLocalY(sun.gameObject, 10, 4).setEase(LeanTweenType.easeInOutQuad);

			yield return new WaitForSeconds(1.5f);

			tree.gameObject.SetActive(true);

			StartCoroutine(FadeWindOut());

			yield return new WaitForSeconds(1.5f);

			// The time-lapse and the side coroutines start together, 3.5 seconds into the shot. So
			// the delays of ShowBuildings (10 s), Clouds (3 s), Smoke (10.6 s) and Comets (6 s)
			// all count from this point.
			timeLapse.Play(18);
			StartCoroutine(ShowBuildings());

			// Clouds
			StartCoroutine(Clouds());
			// Smoke
			StartCoroutine(Smoke());

			StartCoroutine(Comets());

			yield return new WaitForSeconds(2.1f);
			sun.SetActive(false);

			StartCoroutine(Shot2ZoomCam());

			yield return new WaitForSeconds(15.25f);

			// Show swipes
			swipeLeft.gameObject.SetActive(true);
			yield return new WaitForSeconds(1);
			swipeRight.gameObject.SetActive(true);

			yield return new WaitForSeconds(5);

			AudioSource.PlayClipAtPoint(titleClip, Vector3.zero, 0.66f);
			titleSprite.enabled = true;

			yield return new WaitForSeconds(6);
			GameState.Instance.ColorTo(titleSprite.gameObject, Util.SetAlpha(titleSprite.color,0),3.5f);

			yield return new WaitForSeconds(1);

			badNode.gameObject.SetActive(true);
			badIntroSound.gameObject.SetActive(true);

			yield return new WaitForSeconds(2.5f);

            CameraController.FadeOutCamera(6);

            yield return new WaitForSeconds(5);

			FadeGroupIn(comingSoonGroup, 2);
			LeanTween.scale(comingSoonGroup.gameObject, Vector3.one * 1.1f, 6).setEase(LeanTweenType.easeInSine);
			yield return new WaitForSeconds(3);
			FadeGroupOut(comingSoonGroup, 2);

			yield return new WaitForSeconds(1.5f);

			// Show title, website
			FadeGroupIn(websiteGroup, 2);
			LeanTween.scale(websiteGroup.gameObject, Vector3.one * 1.1f, 6).setEase(LeanTweenType.easeInSine);

			yield return new WaitForSeconds(4);

			FadeGroupOut(websiteGroup, 2);

			yield return new WaitForSeconds(3);

			// Application.Quit ends a built player. In the editor it does nothing, and the
			// coroutine goes on past this point.
			Application.Quit();
		}

		yield return new WaitForSeconds(time);

		// The second shot stays active after its wait. Any other shot is turned off before the
		// next one starts.
		if(shot != shots[1])
			shot.SetActive(false);
	}

	IEnumerator EasterEgg(){
		yield return new WaitForSeconds(18.3f);
		easterEggSprite.gameObject.SetActive(true);

		yield return new WaitForSeconds(0.1f);
		easterEggSprite.gameObject.SetActive(false);
	}

	IEnumerator Clouds(){
		yield return new WaitForSeconds(3);
		cloudsEffect.Play();

		Color cloudsStartColor = cloudsEffect.startColor;

		float duration = 5.0f;
		// The clouds' start alpha rises from 0 to full over 5 seconds and then falls back over 5
		// seconds, stepped by deltaTime each frame. Only particles emitted after each change take
		// the new color.
		for(float i=0; i<duration; i+=Time.deltaTime){
			cloudsEffect.startColor = Color.Lerp(Util.SetAlpha(cloudsStartColor,0), cloudsStartColor, i/duration);
			yield return null;
		}
		duration = 5.0f;
		for(float i=duration; i>=0; i-=Time.deltaTime){
			cloudsEffect.startColor = Color.Lerp(Util.SetAlpha(cloudsStartColor,0), cloudsStartColor, i/duration);
			yield return null;
		}
		cloudsEffect.Stop();
	}

	IEnumerator Smoke(){
		yield return new WaitForSeconds(10.6f);
		smokeEffect2.Play();
		yield return new WaitForSeconds(0.9f);
		smokeEffect1.Play();
	}

	IEnumerator Comets(){
		yield return new WaitForSeconds(6);
		comet1.gameObject.SetActive(true);

		yield return new WaitForSeconds(2.5f);
		comet1.gameObject.SetActive(false);
		comet2.gameObject.SetActive(true);

		yield return new WaitForSeconds(3.5f);
		comet2.gameObject.SetActive(false);
		comet3.gameObject.SetActive(true);

		yield return new WaitForSeconds(1.0f);
		comet3.gameObject.SetActive(false);
	}

	IEnumerator ShowBuildings(){
		yield return new WaitForSeconds(10);
		// Activate buildings
		buildingLeft.gameObject.SetActive(true);
		buildingRight.gameObject.SetActive(true);
		buildingRightUpper.gameObject.SetActive(true);

		// MoveBy shifts each building up from where it is: 4.5 units for the two lower buildings
		// and 6.5 units for the upper one, over 12 seconds.
		iTween.MoveBy(buildingLeft.gameObject, iTween.Hash("y",4.5f,"time",12,"easetype",iTween.EaseType.easeInOutQuad));
		iTween.MoveBy(buildingRight.gameObject, iTween.Hash("y",4.5f,"time",12,"easetype",iTween.EaseType.easeInOutQuad));
		iTween.MoveBy(buildingRightUpper.gameObject, iTween.Hash("y",6.5f,"time",12,"easetype",iTween.EaseType.easeInOutQuad));

		GameState.Instance.ColorFrom(shadow.gameObject, Util.SetAlpha(shadow.color,0),4);
		LeanTween.rotate(shadowPivot.gameObject,shadowPivotFinal.eulerAngles,8).setEase(LeanTweenType.easeInOutSine);


	}

	IEnumerator Shot2ZoomCam(){
		Vector3 zoomTowards = new Vector3(0,-3.7f,-10);
		float zoomTime = 15;
		float moveTime = 15;
		float size = 3.5f;
		// The first stage moves the camera to local (0, -3.7, -10) and tweens its size from the
		// current value to 3.5 over 15 seconds along zoomCurve.
		LeanTween.moveLocal(LevelState.Instance.camController.gameObject, zoomTowards, moveTime).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.value(LevelState.Instance.camController.gameObject,Camera.main.orthographicSize,size,zoomTime).setOnUpdate( (float val) => {
			Camera.main.orthographicSize = val;
		}).setEase(zoomCurve);

		// After 15.75 seconds the first tweens have ended. The second stage then starts from
		// whatever size is reached and goes to y 2 and size 2 over 11 seconds.
		yield return new WaitForSeconds(15.75f);

		zoomTowards = new Vector3(0,2,-10);
		zoomTime = 11;
		moveTime = 11;
		size = 2f;
		LeanTween.moveLocal(LevelState.Instance.camController.gameObject, zoomTowards, moveTime).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.value(LevelState.Instance.camController.gameObject,Camera.main.orthographicSize,size,zoomTime).setOnUpdate( (float val) => {
			Camera.main.orthographicSize = val;
		}).setEase(zoomCurve);
	}

	IEnumerator FadeWindOut(){

		// The volume fades to 0 over 8 seconds while the emission rate tweens from 4 toward 0. The
		// particle system is stopped at 5 seconds, while the volume fade is still running.
		iTween.AudioTo(gameObject, iTween.Hash("volume", 0.0f, "easetype", iTween.EaseType.easeInQuad, "time", 8.0f));
		iTween.ValueTo(windEffect.gameObject,iTween.Hash("from",4.0f,"to",0.0f,"time",8.0f,"easetype",iTween.EaseType.easeInQuad,"onupdate","TweenEmissionRate","onupdatetarget",gameObject));

		yield return new WaitForSeconds(5);
		windEffect.Stop();
	}

	void FadeGroupIn(CanvasGroup group, float time = 1){
		StartCoroutine(FadeGroupIn_Internal(group,time));
	}

	IEnumerator FadeGroupIn_Internal(CanvasGroup group, float time = 1){
		// Alpha is reset to 0 first, so the fade always starts from invisible. The coroutine only
		// launches the tween and ends at once.
		group.alpha = 0;
		LeanTween.value(group.gameObject, 0, 1, time).setOnUpdate((float alpha)=>{group.alpha = alpha;}).setEase(LeanTweenType.easeInOutQuad);

		yield break;
	}

	void FadeGroupOut(CanvasGroup group, float time = 1){
		// A group that is already invisible is left alone. Any other group fades from 1, so a
		// partly visible group jumps to full before it fades out.
		if(group.alpha == 0)
			return;

		StartCoroutine(FadeGroupOut_Internal(group,time));
	}

	IEnumerator FadeGroupOut_Internal(CanvasGroup group, float time = 1){
		LeanTween.value(group.gameObject, 1, 0, time).setOnUpdate((float alpha)=>{group.alpha = alpha;}).setEase(LeanTweenType.easeInOutQuad);

		yield break;

	}
}
