/*
 * Drives a chapter-select planet that the player spins by dragging. Each chapter sits at a fixed z
 * angle, and the planet's rotation decides which chapter is current, which time-lapse terrain
 * shows and how loud each chapter's music plays. Touch events move the rotation only while a drag
 * is active, and Update snaps toward the best chapter once the finger lifts. Setup picks the
 * opening state from GameState: a slow scripted rotation after the last level or a store unlock, a
 * faster one on first load, or a direct jump. The transitioningToNewChapter flag, set by both
 * coroutines, blocks dragging and snapping while they run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChapterPlanet : LittleMissBehaviour
{
	/// <summary>
	/// Spacing in degrees that UpdateMusic assumes between adjacent chapters when it rounds a
	/// rotation to a chapter index.
	/// </summary>
	private const float CHAPTER_ANGLE_DELTA = 72f;
	/// <summary>
	/// Within this many degrees of a chapter's facing angle, Update makes that chapter current, and
	/// dragging farther away leaves it. Half of it is also the margin the drag clamp allows past
	/// the first chapter and the last unlocked chapter.
	/// </summary>
	private const float CHAPTER_THRESHOLD_ANGLE = 10f;
	public Transform[] chapterTransforms;
	public TimeLapse[] timeLapses;
	public TimeLapseTerrain[] timeLapseTerrains;
	public SpriteRenderer rockNode;
	public SpriteRenderer badNode;
	public BadIntroSound badIntroSound;
	public GameObject gameEnding;
	public ParticleSystem residualCh5SmokeEffect;
	[HideInInspector]
	public bool transitioningToNewChapter;
	[HideInInspector]
	public ButtonChapterPlanet activePlanet;
	[HideInInspector]
	public bool transitioningToLevel;

	/// <summary>
	/// World z angle of each chapter transform, read in Awake while the planet is unrotated.
	/// Rotating the planet to 360 minus one of these brings that chapter's world z to zero.
	/// </summary>
	private float[] chapterAngles;
	private bool isDragging;
	private int currChapterIndex;
	private int targetChapterIndex;
	private float lerpRatio;
	private int activeTimeLapseTerrainIndex;
	private List<ButtonChapterPlanet> buttons;
	private bool leftCurrChapter;
	private int lastUnlockedChapterIndex;

	public static ChapterPlanet Instance { get; private set; }

	/// <summary>
	/// Static, so it keeps its value across scene loads. It is true only for the first Setup after
	/// launch or after Refresh, which lets that Setup play the fast transition.
	/// </summary>
	private static bool isInitialLoad = true;

	void OnEnable ()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	void OnDisable ()
	{
		// Both OnDisable and OnDestroy unsubscribe. Removing a handler that is not subscribed has
		// no effect, so running this twice does no harm.
		Unsubscribe ();
	}
	
	void OnDestroy ()
	{
		Unsubscribe ();
	}
	
	/// <summary>
	/// Unsubscribe from the simple gestures events.
	/// </summary>
	void Unsubscribe ()
	{
		// Unsubscribe events
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	void On_TouchStart (Gesture gesture)
	{
		if (MainGUI.Instance.isInSettings || MainGUI.Instance.isTitleSequence) return;

		// A touch that starts near a chapter button counts as a tap, not a drag, so the planet
		// does not turn under it.
		isDragging = !IsNearButton (gesture.GetTouchToWordlPoint (0f, true));
	}

	void On_TouchDown (Gesture gesture)
	{
		if (MainGUI.Instance.isInSettings || MainGUI.Instance.isTitleSequence) return;
		if (!isDragging || transitioningToNewChapter) return;

		// Horizontal movement is taken as a fraction of screen width and capped at ±0.1, so one
		// event turns the planet at most 10 degrees, or 40 on the listed platforms. For example,
		// 0.05 of the width turns 5 degrees, or 20 with the 4x multiplier.
		float deltaX = Mathf.Clamp (gesture.deltaPosition.x / Screen.width, -0.1f, 0.1f);

		float deltaMult = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player || Application.platform == RuntimePlatform.MetroPlayerARM ? 4f : 1f;

		float newAngle = transform.eulerAngles.z - deltaX * deltaMult * 100f;

		if (!GameState.Instance.HasFinishedGame ())
		{
			// Before the game is finished the drag cannot wrap. A negative result is held at 0
			// before the 0–360 wrap, so turning back past zero stops there instead of jumping to
			// 359.
			newAngle = Mathf.Max (newAngle, 0f);
			
			newAngle = Mathf.Repeat (newAngle, 360f);
			
			// The limits sit half a threshold (5 degrees) beyond the facing angles of chapter 0
			// and of the last unlocked chapter, so the player cannot spin onto a locked chapter.
			float max = Mathf.Repeat (360f - chapterAngles[0], 360f) - CHAPTER_THRESHOLD_ANGLE / 2f;
			float min = Mathf.Repeat (360f - chapterAngles[lastUnlockedChapterIndex], 360f) + CHAPTER_THRESHOLD_ANGLE / 2f;

			newAngle = Mathf.Clamp (newAngle, max, min);
		}

		Util.SetRotZ (transform, newAngle);
	}

	void On_TouchUp (Gesture gesture)
	{
		if (MainGUI.Instance.isInSettings || MainGUI.Instance.isTitleSequence) return;

		isDragging = false;
	}

	void Awake ()
	{
		if (Instance != null && Instance != this)
		{
			Destroy (gameObject);
			return;
		}

		Instance = this;

		// Rotation is reset before the chapter angles are read so that they are measured against
		// an unrotated planet.
		Util.SetRotZ (transform, 0f);

		chapterAngles = new float[chapterTransforms.Length];
		for (int i = 0; i < chapterAngles.Length; i++)
		{
			chapterAngles[i] = chapterTransforms[i].eulerAngles.z;
		}

		buttons = new List<ButtonChapterPlanet> ();

		// The buttons are collected once, and IsNearButton and Refresh use only these.
		buttons.AddRange (FindObjectsOfType<ButtonChapterPlanet> ());
	}

	void Start ()
	{
		Setup ();
	}

	void Setup ()
	{
		lastUnlockedChapterIndex = GameState.Instance.GetLastUnlockedChapter ();

		// Both indices start at the last visited chapter, so the scripted transitions below rotate
		// from there toward GameState.chapterIndex.
		currChapterIndex = targetChapterIndex = GameState.Instance.lastChapterIndex;

		if (GameState.Instance.CameFromLastLevel ())
		{
			// If the user just came from the last level, do chapter transitioning
			StartCoroutine (TransitionToNewChapter ());
		}
		else if (GameState.Instance.IsChapterUnlocked (GameState.Instance.chapterIndex) && GameState.Instance.chapterIndex != GameState.Instance.lastChapterIndex)
		{
			// If the user just unlocked a chapter in the store, do chapter transitioning immediately
			StartCoroutine (TransitionToNewChapter ());
		}
		else if (isInitialLoad && currChapterIndex != 0)
		{
			// This branch runs only on the first Setup since launch or Refresh, and only when the
			// last chapter is not chapter 0.
			StartCoroutine (FastTransitionToChapter ());
		}
		else
		{
			SetCurrChapter (false);

			Util.SetRotZ (transform, 360f - chapterAngles[GameState.Instance.lastChapterIndex]);	
		}

		SetActiveTimeLapseTerrain ();

		// && binds tighter than ||, so an unlocked chapter 2 raises the bad node whether or not a
		// transition is running. 5.5 is the same height the transitions tween it to.
		if (!transitioningToNewChapter && GameState.Instance.IsChapterUnlocked (1) || GameState.Instance.IsChapterUnlocked (2))
		{
			Util.SetLocalPosY (badNode.transform, 5.5f);
		}

		isInitialLoad = false;
	}

	bool IsNearButton (Vector3 pos)
	{
		for (int i = 0; i < buttons.Count; i++)
		{
			if (buttons[i].IsNear (pos)) return true;
		}

		return false;
	}

	/// <summary>
	/// Slow transition. It shows the last chapter, waits 1.5 s, then rotates for 15 s to
	/// GameState.chapterIndex. At 11 s into the rotation it hides the chapter title group and, for
	/// chapter 1, raises the bad node. At 14 s the target becomes current, and at 15 s the GUI
	/// fades back in and the flag is released.
	/// </summary>
	IEnumerator TransitionToNewChapter ()
	{
		// Doing this here so that the smoke is visible right after level bootup
		if (GameState.Instance.CameFromLastLevel ())
		{
			gameEnding.gameObject.SetActive (true);
			residualCh5SmokeEffect.Stop ();
		}

		Util.SetRotZ (transform, 360f - chapterAngles[GameState.Instance.lastChapterIndex]);

		transitioningToNewChapter = true;

		MainGUI.Instance.Hide ();

		yield return new WaitForSeconds (1.5f);

		LeaveCurrChapter ();

		audio.Play ();

		targetChapterIndex = GameState.Instance.chapterIndex;
		
		float targetAngle = 360f - chapterAngles[targetChapterIndex];

		float time = 15f;

		LeanTween.rotateZ (gameObject, targetAngle, time).setEase (LeanTweenType.easeInOutQuad);

		yield return new WaitForSeconds (time - 4f);

		if (targetChapterIndex == 1)
		{
			LeanTween.moveLocalY (badNode.gameObject, 5.5f, 6f).setEase (LeanTweenType.easeInOutQuad);
			badIntroSound.gameObject.SetActive (true);
		}

		MainGUI.Instance.chapterGroup.alpha = 0f;

		yield return new WaitForSeconds (3f);

		SetCurrChapter (true);

		yield return new WaitForSeconds (1f);

		MainGUI.Instance.FadeIn ();

		transitioningToNewChapter = false;
	}

	/// <summary>
	/// Faster variant used on first load. It starts one chapter before the target and waits 3.5 s
	/// before rotating, or 8.5 s when the constellation is shown first. It then rotates for 8 s;
	/// the target becomes current 7 s in and the flag clears at 8 s. The GUI is not hidden during
	/// this variant.
	/// </summary>
	IEnumerator FastTransitionToChapter ()
	{
		bool showConstellation = GameState.showConstellation || (GameState.Instance.HasFinishedGame () && GameState.showTitle);

		// Starting one chapter back gives the rotation something to pass through; for example,
		// target 3 starts from chapter 2, and chapter 0 starts from itself.
		int lastChapterIndex = Mathf.Max (targetChapterIndex - 1, 0);

		Util.SetRotZ (transform, 360f - chapterAngles[lastChapterIndex]);

		transitioningToNewChapter = true;

		yield return new WaitForSeconds (0.5f);

		LeaveCurrChapter ();

		if (showConstellation)
		{
			// Wait for constellation to be shown first
			yield return new WaitForSeconds (4f + 4f);
		}
		else
		{
			yield return new WaitForSeconds (3f);
		}

		targetChapterIndex = GameState.Instance.chapterIndex;
		
		float targetAngle = 360f - chapterAngles[targetChapterIndex];

		float time = 8f;

		LeanTween.rotateZ (gameObject, targetAngle, time).setEase (LeanTweenType.easeInOutQuad);

		yield return new WaitForSeconds (time - 4f);

		if (targetChapterIndex == 1)
		{
			LeanTween.moveLocalY (badNode.gameObject, 5.5f, 6f).setEase (LeanTweenType.easeInOutQuad);
			badIntroSound.gameObject.SetActive (true);
		}

		yield return new WaitForSeconds (3f);

		SetCurrChapter (true);

		yield return new WaitForSeconds (1f);

		transitioningToNewChapter = false;
	}

	void Update ()
	{
		// These steps run even during transitions, so terrain, time lapse and music follow the
		// scripted rotation too.
		SetActiveTimeLapseTerrain ();

		float angle = Mathf.Clamp (transform.eulerAngles.z, 0f, 360f);

		// lerpRatio is how far the rotation has moved from the active terrain's chapter angle
		// toward the next chapter's. For example, with angles 72 and 144 and rotation 108 it is
		// 0.5. Rounding and mapping 360 to 0 match the segment bounds in
		// SetActiveTimeLapseTerrain.
		float angle1 = Mathf.Round (360f - chapterAngles[activeTimeLapseTerrainIndex]);

		if (angle1 == 360f)
		{
			angle1 = 0f;
		}

		float angle2 = Mathf.Round (360f - chapterAngles[(activeTimeLapseTerrainIndex + 1) % chapterAngles.Length]);

		lerpRatio = (angle - angle1) / (angle2 - angle1);

		timeLapses[activeTimeLapseTerrainIndex].UpdateTimeLapse (lerpRatio);

		UpdateMusic ();

		// Past this point, snapping and chapter changes are left to the transition coroutines.
		if (transitioningToNewChapter) return;

		// Determine target angle (bias current chapter)
		float targetAngle = 0f;
		float minDelta = float.PositiveInfinity;
		for (int i = 0; i < chapterAngles.Length; i++)
		{
			float delta = GetDeltaAngle (chapterAngles[i]);

			// The current chapter's distance is multiplied by five, so it stays the target only
			// while five times its distance is smaller than every other chapter's distance. At 8
			// degrees away it scores 40 and beats a chapter 64 away, but at 20 degrees it scores
			// 100 and loses to one 52 away.
			if (i == currChapterIndex)
			{
				delta *= 5f;
			}

			if (delta < minDelta)
			{
				minDelta = delta;
				targetAngle = 360f - chapterAngles[i];

				targetChapterIndex = i;
			}
		}

		// While dragging, moving more than the threshold away from the target marks the current
		// chapter as left.
		if (!leftCurrChapter && isDragging)
		{
			if (Mathf.Abs (Mathf.DeltaAngle (targetAngle, transform.eulerAngles.z)) > CHAPTER_THRESHOLD_ANGLE)
			{
				LeaveCurrChapter ();
			}
		}

		if (currChapterIndex != targetChapterIndex)
		{
			// A new target becomes current once the planet is within the threshold of it, whether
			// the planet is being dragged or settling.
			if (Mathf.Abs (Mathf.DeltaAngle (targetAngle, transform.eulerAngles.z)) < CHAPTER_THRESHOLD_ANGLE)
			{
				SetCurrChapter (true);
			}
		}

		if (isDragging) return;

		Vector3 euler = transform.eulerAngles;
		float velocity = 0f;
		// velocity is a fresh local each frame, so the damp starts from rest every frame instead
		// of carrying speed over.
		euler.z = Mathf.SmoothDampAngle (euler.z, targetAngle, ref velocity, 0.2f);
		transform.eulerAngles = euler;
	}

	void UpdateMusic ()
	{
		float angle = Mathf.Clamp (transform.eulerAngles.z, 0f, 360f);

		if (angle == 360f)
		{
			angle = 0f;
		}

		// The nearest chapter is found by rounding rotation over 72; for example, 100 degrees
		// gives 1.39, so index 1. Volume then falls linearly from 1 at that chapter's angle to 0
		// at 36 degrees away, and Lerp clamps anything beyond.
		int chapterIndex = Mathf.RoundToInt (angle / CHAPTER_ANGLE_DELTA) % chapterAngles.Length;

		float deltaAngle = Mathf.Abs (Mathf.DeltaAngle (360f - chapterAngles[chapterIndex], transform.eulerAngles.z));

		float volumeScalar = Mathf.Lerp (1f, 0f, deltaAngle / (CHAPTER_ANGLE_DELTA / 2f));

		Music.Instance.DriveVolumeInChapterPlanet (chapterIndex, volumeScalar);
	}

	void LeaveCurrChapter ()
	{
		leftCurrChapter = true;
	}

	void SetCurrChapter (bool fadein)
	{
		leftCurrChapter = false;

		currChapterIndex = targetChapterIndex;

		MainGUI.Instance.SetChapter (currChapterIndex, fadein);
	}

	void SetActiveTimeLapseTerrain ()
	{
		// The clamp and the 360-to-0 mapping keep the rotation comparable with the rounded segment
		// bounds below.
		float angle = Mathf.Clamp (transform.eulerAngles.z, 0f, 360f);

		if (angle == 360f)
		{
			angle = 0f;
		}

		for (int i = 0; i < timeLapseTerrains.Length; i++)
		{
			float angle1 = Mathf.Round (360f - chapterAngles[i]);

			if (angle1 == 360f)
			{
				angle1 = 0f;
			}

			float angle2 = Mathf.Round (360f - chapterAngles[(i + 1) % chapterAngles.Length]);
			// Each terrain owns the half-open range from its chapter's angle up to the next
			// chapter's, and only the matching terrain is enabled. If none matches, all terrains
			// are disabled and activeTimeLapseTerrainIndex keeps its last value.
			if (angle >= angle1 && angle < angle2)
			{
				timeLapseTerrains[i].gameObject.SetActive (true);
				activeTimeLapseTerrainIndex = i;
			}
			else
			{
				timeLapseTerrains[i].gameObject.SetActive (false);
			}
		}
	}

	float GetDeltaAngle (float value)
	{
		// Distance in degrees between a chapter's stored angle and 360 minus the planet's z, the
		// same mirrored relation used for facing angles elsewhere. DeltaAngle wraps the difference
		// into ±180 before the absolute value is taken.
		return Mathf.Abs (Mathf.DeltaAngle (value, 360f - transform.eulerAngles.z));
	}

	float GetNextChapterAngle ()
	{
		// Facing angle of the next chapter, wrapping past the last one, with 360 reported as 0.
		float angle = 360f - chapterAngles[(currChapterIndex + 1) % chapterAngles.Length];

		if (angle == 360f)
		{
			return 0f;
		}

		return angle;
	}

	float GetPrevChapterAngle ()
	{
		// Facing angle of the previous chapter, wrapping from chapter 0 to the last one, with 360
		// reported as 0.
		int prevChapterIndex = currChapterIndex - 1;

		if (prevChapterIndex < 0)
		{
			prevChapterIndex = chapterAngles.Length - 1;
		}

		float angle = 360f - chapterAngles[prevChapterIndex];

		if (angle == 360f)
		{
			return 0f;
		}

		return angle;
	}
	
	public void SetActivePlanet (ButtonChapterPlanet planet) 
	{
		// Only one planet button is active at a time. The old one is cleared unless the same
		// button is being set again.
		if (activePlanet != null && activePlanet != planet)
		{
			activePlanet.ClearActive ();
		}

		activePlanet = planet;
	}
	
	public float GetButtonAlpha (int chapterIndex)
	{
		// Buttons normally fade out over 20 degrees, so 10 degrees away gives 0.5. During
		// transitions they fade over 2 degrees, so only the chapter being reached shows.
		float deltaAngle = Mathf.Abs (Mathf.DeltaAngle (360f - chapterAngles[chapterIndex], transform.eulerAngles.z));

		if (transitioningToNewChapter)
		{
			return Mathf.Lerp (1f, 0f, deltaAngle / 2f);
		}

		return Mathf.Lerp (1f, 0f, deltaAngle / (CHAPTER_THRESHOLD_ANGLE * 2f));
	}

	public int GetCurrChapterIndex ()
	{
		return currChapterIndex;
	}

	public void Refresh ()
	{
		// Setting isInitialLoad first lets Setup take the fast-transition branch again, as it does
		// on launch.
		isInitialLoad = true;

		Setup ();

		foreach (ButtonChapterPlanet button in buttons)
		{
			button.Refresh ();
		}
	}

	public float GetLerpRatio ()
	{
		return lerpRatio;
	}
}
