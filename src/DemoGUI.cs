/*
 * Drives the demo-only screens. It turns itself off outside demo mode and keeps a single live
 * instance. It shows a store badge that matches the string language, and sets the badge again on
 * any frame the language changes. Public entry points start coroutines that fade canvas groups
 * through GameGUI on fixed timings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DemoGUI : LittleMissBehaviour {

	public CanvasGroup demoIntroSplashGroup;

	public CanvasGroup demoOutroSplashGroup, demoOutroBadgeGroup, demoOutroLogoGroup, demoOutroLogoWhiteGroup, demoOutroRestartGroup;

	public UnityEngine.UI.Button badgeButton;
	public Sprite badge_EN;
	public Sprite badge_DE;
	public Sprite badge_ES;
	public Sprite badge_KR;
	public Sprite badge_JP;
	public Sprite badge_FR;
	public Sprite badge_IT;
	public Sprite badge_CN;
	public Sprite badge_HK_TW;
	public Sprite badge_RU;
	public Sprite badge_PTBR;

	public static DemoGUI Instance {get; private set;}

	void Awake(){
		// The object is turned off before the instance check, so outside demo mode no object
		// registers itself as Instance.
		if(!GameState.DEMO_MODE){
			gameObject.SetActive(false);
			return;
		}

		// Only one DemoGUI should ever exist at a time.
		if(Instance != null && Instance != this) {

			Destroy(gameObject);
		} else {

			Instance = this;

		}
	}

	// Use this for initialization
	void Start () {
		SetBadge();
	}

	void LateUpdate(){
		if(GameState.Instance.languageChangedThisFrame){
			SetBadge();
		}
	}

	void SetBadge(){
		// Badges are picked from StringManager.CurrentLanguage. Chinese and ChineseSimplified
		// share one badge, and Russian and Belarusian share another. Any language not listed falls
		// back to the English badge.
		Sprite badge = badge_EN;

		// Uses the language the strings were loaded in, so a language chosen in game shows too.
		SystemLanguage language = StringManager.CurrentLanguage;
		switch(language){
		case SystemLanguage.English: 			badge = badge_EN;break;
		case SystemLanguage.German:				badge = badge_DE;break;
		case SystemLanguage.Spanish:			badge = badge_ES;break;
		case SystemLanguage.Korean:				badge = badge_KR;break;
		case SystemLanguage.Japanese:			badge = badge_JP;break;
		case SystemLanguage.French:				badge = badge_FR;break;
		case SystemLanguage.Italian:			badge = badge_IT;break;
		case SystemLanguage.Chinese:
		case SystemLanguage.ChineseSimplified:	badge = badge_CN;break;
		case SystemLanguage.ChineseTraditional: badge = badge_HK_TW;break;
		case SystemLanguage.Russian:
		case SystemLanguage.Belarusian: 		badge = badge_RU;break;
		case SystemLanguage.Portuguese:	        badge = badge_PTBR; break;
		default:								badge = badge_EN;break;
		}

		badgeButton.image.sprite = badge;
	}

	public void Demo_ShowIntroSplash(){
		StartCoroutine(Demo_ShowIntroSplash_Internal());
	}

	IEnumerator Demo_ShowIntroSplash_Internal(){
		// Game time is frozen here, so the waits use Util.WaitForRealTime. A WaitForSeconds would
		// never finish at timeScale 0.
		Time.timeScale = 0;

		yield return StartCoroutine(Util.WaitForRealTime(1));
		GameGUI.Instance.FadeGroupIn(demoIntroSplashGroup,3);
		yield return StartCoroutine(Util.WaitForRealTime(3.5f));
		// Time resumes 1 + 3.5 = 4.5 real seconds after the call, which is after the 3-second
		// fade-in has finished, and only then does the splash fade out over 2 seconds.
		Time.timeScale = 1;
		GameGUI.Instance.FadeGroupOut(demoIntroSplashGroup,2);
	}

	public void Demo_ShowOutroSplash(){
		StartCoroutine(Demo_ShowOutroSplash_Internal());
	}

	IEnumerator Demo_ShowOutroSplash_Internal(){
		GameGUI.Instance.FadeGroupIn(demoOutroSplashGroup,3);
		yield return new WaitForSeconds(3);
		GameGUI.Instance.FadeGroupIn(demoOutroBadgeGroup,2);
		yield return new WaitForSeconds(6);

		// Nine seconds into the outro, the camera fades over 3 seconds while the logo cross-fades
		// to its white version over 8 seconds. The restart prompt starts fading in 3 seconds
		// later.
		CameraController.FadeOutCamera(3);
		GameGUI.Instance.FadeGroupOut(demoOutroLogoGroup, 8);
		GameGUI.Instance.FadeGroupIn(demoOutroLogoWhiteGroup, 8);

		yield return new WaitForSeconds(3);

		GameGUI.Instance.FadeGroupIn(demoOutroRestartGroup,3);

	}

	public void Demo_AppStore(){
		Application.OpenURL("https://itunes.apple.com/app/prune/id972319818?mt=8");
	}

	public void Demo_Restart(){
		StartCoroutine(Demo_Restart_Internal());
	}

	IEnumerator Demo_Restart_Internal(){
		GameGUI.Instance.FadeGroupOut(demoOutroSplashGroup,3);
		yield return new WaitForSeconds(3);

		// The next level loads only after the 3-second fade-out of the outro splash has had time
		// to finish.
		GameState.Instance.FirstLevel();
	}
}
