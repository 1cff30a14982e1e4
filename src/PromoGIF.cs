/*
 * Moves the camera for a promo capture once the 5 key is pressed. The camera jumps to x 9 and
 * eases to x 3, and five seconds later pans to x -5.39. It then fades the left shadow up to 75/255
 * alpha and sweeps the camera to x -42.
 */
using UnityEngine;
using System.Collections;

public class PromoGIF : LittleMissBehaviour {

	public SpriteRenderer shadowLeftSprite;
	public SpriteRenderer shadowSprite;

	// Use this for initialization
	IEnumerator Start () {
		while(!Input.GetKeyDown("5")){
			yield return null;
		}

		// Initial position
		Util.SetX(Camera.main.transform, 9);
		LeanTween.moveX(Camera.main.gameObject, 3.0f, 1.0f/2).setEase(LeanTweenType.easeOutCubic);

		yield return new WaitForSeconds(5);
		// to left

		LeanTween.moveX(Camera.main.gameObject, -5.39f, 1.5f).setEase(LeanTweenType.easeInOutCubic);
		yield return new WaitForSeconds(2.2f);
		shadowLeftSprite.color = Util.SetAlpha(shadowLeftSprite.color, 0);
		// hit shadow left

		LeanTween.alpha(shadowLeftSprite.gameObject, 75.0f/255, 1.5f).setEase(LeanTweenType.easeInSine);
		LeanTween.moveX(Camera.main.gameObject, -42, 2f).setEase(LeanTweenType.easeInOutCubic);
	}
}
