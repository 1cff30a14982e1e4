/*
 * Listens to EasyTouch: a touch counts as a tap only if it both starts and ends within radius of
 * the button, and a tap starts PlayChapter only while CanTap holds. Every frame, the unlocked or
 * locked colour has its alpha scaled by ChapterPlanet's alpha for this button, and the button
 * grows by 1.2 while it is the active one.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A chapter's button on the chapter planet. It fades with the planet's angle and, when tapped
/// while its chapter is the current one and unlocked, becomes the active planet and starts that
/// chapter's next level after the menu outro.
/// </summary>
public class ButtonChapterPlanet : LittleMissBehaviour
{
	public int chapterIndex;
	public float radius = 0.75f;
	public Color lockedColor = new Color(1f, 1f, 1f, 0.3f);

	bool unlocked;
	bool pressed;
	bool isActive;
	Color defaultColor;

	void Awake()
	{
		defaultColor = spriteRenderer.color;
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	void OnDisable()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		unlocked = GameState.Instance.IsChapterUnlocked(chapterIndex);
	}

	public bool IsNear(Vector3 pos)
	{
		// Vector2.Distance drops z, so only the x and y distance counts.
		return Vector2.Distance(pos, transform.position) <= radius;
	}

	public void ClearActive()
	{
		isActive = false;
	}

	bool CanTap()
	{
		ChapterPlanet planet = ChapterPlanet.Instance;
		// The alpha test above 0.5 means a button that is still more than half faded ignores taps.
		return unlocked && !planet.transitioningToLevel && !planet.transitioningToNewChapter
			&& planet.GetCurrChapterIndex() == chapterIndex && planet.GetButtonAlpha(chapterIndex) > 0.5f;
	}

	void On_TouchStart(Gesture gesture)
	{
		if (MainGUI.Instance.isInSettings || MainGUI.Instance.isTitleSequence) return;
		// Set on every touch start, so a touch that begins elsewhere clears an earlier press.
		pressed = IsNear(gesture.GetTouchToWordlPoint(0f, true));
	}

	void On_TouchUp(Gesture gesture)
	{
		bool tapped = pressed && IsNear(gesture.GetTouchToWordlPoint(0f, true));
		pressed = false;
		if (tapped && CanTap()) StartCoroutine(PlayChapter());
	}

	IEnumerator PlayChapter()
	{
		isActive = true;
		ChapterPlanet.Instance.SetActivePlanet(this);
		// Set before the outro wait, so CanTap refuses every later tap on any button until the
		// level loads.
		ChapterPlanet.Instance.transitioningToLevel = true;
		GameGUI.Instance.PlayConfirmSound();
		LevelState.Instance.MainMenuOutro();
		CameraController.FadeOutCamera(LevelState.LEVEL_OUTRO_TIME);
		yield return new WaitForSeconds(LevelState.LEVEL_OUTRO_TIME);
		GameState.Instance.LoadLevel(GameState.Instance.GetChapterNextLevel(chapterIndex));
	}

	void Update()
	{
		Color color = unlocked ? defaultColor : lockedColor;
		float alpha = ChapterPlanet.Instance.GetButtonAlpha(chapterIndex);
		spriteRenderer.color = Util.SetAlpha(color, color.a * alpha);
		transform.localScale = Vector3.one * (isActive ? 1.2f : 1f);
	}
}
