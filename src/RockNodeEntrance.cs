using UnityEngine;
using System.Collections;

public class RockNodeEntrance : LittleMissBehaviour {

	public SpriteRenderer shadow;

	// Use this for initialization
	IEnumerator Start () {
		// A negative level index skips the entrance. Otherwise the rock slides from local y 10.5
		// to 7.5, and its hidden shadow fades back in.
		int index = GameState.Instance.activeLevelIndex;
		if(index<0)
			yield break;

		Color shadowColor = shadow.color;
		shadow.color = Util.SetAlpha(shadowColor, 0.0f);

		Util.SetLocalPosY(transform, 10.5f);

		LeanTween.moveLocalY(gameObject, 7.5f, 7).setEase(LeanTweenType.easeOutSine);
		yield return new WaitForSeconds(2);

		GameState.Instance.ColorTo(shadow.gameObject, shadowColor, 5);
	}
}
