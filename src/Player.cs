/*
 * Each touch gets a mode at On_TouchStart, stored by finger index in fingers. On_TouchDown and
 * On_TouchUp look that mode up to route the finger to the seed, its reserved PlayerSwipe, camera
 * panning or the pinch, and they ignore fingers that never got a mode. The seed field is shared by
 * the planting methods: TryStartSeed creates it, DragSeed moves it and ReleaseSeed plants or
 * cancels it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's hands in a level. Touches come from EasyTouch, as for Draggable and ChapterPlanet:
/// a touch in a plantable zone or tree node drags a new seed up through the surface to plant it;
/// any other one-finger touch moves a swipe that prunes what it crosses (or, in camera mode or
/// while there is no branch to cut, pans the camera); two fingers pan and zoom the camera and a
/// double tap gives the camera back to the smart camera. Also keeps the level's flower scores,
/// cuts and sounds.
/// </summary>
public class Player : LittleMissBehaviour
{
	/// <summary>
	/// A touch counts as a tap only if no finger is left and it ends less than 0.25 s after the
	/// latest touch start; two taps less than 0.3 s apart start the smart camera.
	/// </summary>
	const float DOUBLE_TAP_TIME = 0.3f;
	const float TAP_MAX_TIME = 0.25f;
	const float TREENGLISH_RANGE = 3f;
	const float TREENGLISH_SWIPE_TIME = 1f;

	public Seed seedPrefab;
	public Tree treePrefab;
	public PlayerSwipe[] swipes;

	[HideInInspector] public Seed seed;
	[HideInInspector] public int numActiveDragging;
	[HideInInspector] public float scrollPos;
	[HideInInspector] public bool plantedTree;
	[HideInInspector] public bool replantedTree;
	[HideInInspector] public bool disablePruningBranches;
	[HideInInspector] public int fruitScore;
	[HideInInspector] public int secretScore;

	enum Mode { Seed, Swipe, Pan, Pinch }

	/// <summary>
	/// Mode chosen for each finger index at touch start; a touch whose finger is missing here is
	/// ignored on down and up.
	/// </summary>
	Dictionary<int, Mode> fingers = new Dictionary<int, Mode>();
	Dictionary<int, Vector2> pinchFingers = new Dictionary<int, Vector2>();
	bool showingTreenglish;
	/// <summary>
	/// A negative value means there is no earlier distance, so the next pinch update starts panning
	/// instead of zooming.
	/// </summary>
	float pinchDistance;
	float lastTapTime = -1f;
	float touchStartTime;
	int numCuts;

	void Awake()
	{
		GameState.Instance.player = this;
		foreach (PlayerSwipe swipe in swipes)
		{
			swipe.player = this;
		}
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	void OnDisable()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	void Update()
	{
		scrollPos = Camera.main.transform.position.y;
	}

	//--------------------
	// Touches
	//--------------------
	static Vector3 WorldPos(Gesture gesture)
	{
		return gesture.GetTouchToWordlPoint(0f, true);
	}

	CameraController Cam { get { return LevelState.Instance.camController; } }

	void On_TouchStart(Gesture gesture)
	{
		Vector3 pos = WorldPos(gesture);
		// Overwritten by every new finger, so tap timing runs from the last finger to touch down.
		touchStartTime = Time.unscaledTime;
		if (GameGUI.Instance.isInMenu && !GameGUI.Instance.cameraMode)
		{
			GameGUI.Instance.HandleExitMenu(pos);
			return;
		}
		// While something is being dragged, or when the touch lands on a Draggable, the finger
		// gets no mode and the player ignores it.
		if (numActiveDragging > 0) return;
		if (gesture.pickObject != null && gesture.pickObject.GetComponent<Draggable>() != null) return;

		if (gesture.touchCount > 1)
		{
			StartPinch(gesture);
			return;
		}
		bool cameraMode = GameGUI.Instance.cameraMode;
		// Order of precedence: a seed if one can be planted, then panning in camera mode or when
		// nothing can be cut, and otherwise a swipe.
		if (!cameraMode && TryStartSeed(gesture.fingerIndex, pos)) return;
		if (cameraMode || !HasBranchesToCut())
		{
			if (Cam.CanPanZoom()) Cam.StartPanning(gesture.position);
			fingers[gesture.fingerIndex] = Mode.Pan;
			return;
		}
		// If every swipe is busy, the finger is left without a mode and the touch does nothing.
		foreach (PlayerSwipe swipe in swipes)
		{
			if (!swipe.IsFree()) continue;
			swipe.transform.position = new Vector3(pos.x, pos.y, swipe.transform.position.z);
			swipe.Reserve(gesture.fingerIndex, swipe.transform.position);
			fingers[gesture.fingerIndex] = Mode.Swipe;
			return;
		}
	}

	void On_TouchDown(Gesture gesture)
	{
		Mode mode;
		if (!fingers.TryGetValue(gesture.fingerIndex, out mode)) return;
		Vector3 pos = WorldPos(gesture);
		switch (mode)
		{
			case Mode.Seed:
				DragSeed(pos);
				break;
			case Mode.Swipe:
				foreach (PlayerSwipe swipe in swipes)
				{
					if (swipe.IsActive(gesture.fingerIndex))
					{
						swipe.transform.position = new Vector3(pos.x, pos.y, swipe.transform.position.z);
					}
				}
				break;
			case Mode.Pan:
				Cam.UpdatePanning(gesture.position);
				break;
			case Mode.Pinch:
				pinchFingers[gesture.fingerIndex] = gesture.position;
				UpdatePinch();
				break;
		}
	}

	void On_TouchUp(Gesture gesture)
	{
		Mode mode;
		if (!fingers.TryGetValue(gesture.fingerIndex, out mode))
		{
			return;
		}
		fingers.Remove(gesture.fingerIndex);
		switch (mode)
		{
			case Mode.Seed:
				ReleaseSeed();
				break;
			case Mode.Swipe:
				foreach (PlayerSwipe swipe in swipes)
				{
					if (swipe.IsActive(gesture.fingerIndex)) swipe.Release();
				}
				break;
			case Mode.Pan:
			case Mode.Pinch:
				// When one of two pinch fingers lifts, the other stays in Pinch mode, but
				// UpdatePinch needs two positions, so the camera holds still until another finger
				// starts a new pinch.
				pinchFingers.Remove(gesture.fingerIndex);
				Cam.StopPanning();
				break;
		}
		if (fingers.Count == 0 && Time.unscaledTime - touchStartTime < TAP_MAX_TIME) CheckDoubleTap();
	}

	void CheckDoubleTap()
	{
		// Resetting to -1 after a double tap means a third quick tap starts a new pair instead of
		// firing again.
		if (lastTapTime >= 0f && Time.unscaledTime - lastTapTime < DOUBLE_TAP_TIME)
		{
			Cam.StartSmartCam(true);
			lastTapTime = -1f;
			return;
		}
		lastTapTime = Time.unscaledTime;
	}

	bool HasBranchesToCut()
	{
		foreach (Tree tree in GameState.Instance.trees)
		{
			if (!tree.isDecaying && tree.IsPlanted() && tree.branches.Count > 0) return true;
		}
		// The white tree counts whenever it has branches, without the decay and planted checks the
		// other trees get.
		return GameState.Instance.whiteTree != null && GameState.Instance.whiteTree.branches.Count > 0;
	}

	void ReleaseSwipes()
	{
		foreach (PlayerSwipe swipe in swipes)
		{
			if (!swipe.IsFree()) swipe.Release();
		}
	}

	//--------------------
	// Camera
	//--------------------
	void StartPinch(Gesture gesture)
	{
		ReleaseSwipes();
		// Loops over a copy of the keys so entries can be changed inside the loop; fingers in Seed
		// mode keep dragging through the pinch.
		List<int> ids = new List<int>(fingers.Keys);
		foreach (int id in ids)
		{
			if (fingers[id] != Mode.Seed) fingers[id] = Mode.Pinch;
		}
		fingers[gesture.fingerIndex] = Mode.Pinch;
		pinchFingers[gesture.fingerIndex] = gesture.position;
		pinchDistance = -1f;
	}

	/// <summary>
	/// Spreading two fingers zooms in, moving them pans.
	/// </summary>
	void UpdatePinch()
	{
		if (pinchFingers.Count < 2) return;
		// Dictionary order is not fixed, but the distance and the midpoint are the same either
		// way; with three pinch fingers, only the first two are used.
		List<Vector2> at = new List<Vector2>(pinchFingers.Values);
		float dist = Vector2.Distance(at[0], at[1]);
		Vector2 mid = (at[0] + at[1]) / 2f;
		if (!Cam.CanPanZoom()) return;
		if (pinchDistance < 0f)
		{
			Cam.StartPanning(mid);
		}
		else
		{
			// Converts the change in finger spread from pixels into world units, since the screen
			// height shows twice the orthographic size: spreading from 200 to 300 px on a 1000 px
			// screen with size 5 gives 100 / 1000 * 2 * 5 = 1.
			float amount = (dist - pinchDistance) / Screen.height * 2f * Camera.main.orthographicSize;
			if (amount != 0f) Cam.ManualZoomCamera(Camera.main.ScreenToWorldPoint(mid), amount);
			Cam.UpdatePanning(mid);
		}
		pinchDistance = dist;
	}

	//--------------------
	// Planting
	//--------------------
	bool TryStartSeed(int finger, Vector3 pos)
	{
		if (seed != null || !LevelState.Instance.canPlant || LevelState.Instance.isCutscene) return false;
		Zone zone = null;
		TreeNode node = null;
		foreach (Zone z in LevelState.Instance.zones)
		{
			// Zones are tried before tree nodes and the first match wins; the node search runs
			// only when no zone fits.
			if (z != null && z.gameObject.activeInHierarchy && z.CanPlant(pos)) { zone = z; break; }
		}
		if (zone == null)
		{
			foreach (TreeNode n in GameState.Instance.treeNodes)
			{
				if (n.CanPlant(pos)) { node = n; break; }
			}
			if (node == null) return false;
		}
		seed = seedPrefab.Spawn(pos, Quaternion.identity);
		seed.Setup(pos, zone, node);
		fingers[finger] = Mode.Seed;
		return true;
	}

	void DragSeed(Vector3 pos)
	{
		if (seed == null) return;
		seed.OnDrag(pos);
		Tree tree = seed.myTree;
		if (!tree.brokeThroughSurface)
		{
			Zone zone = seed.GetZone();
			TreeNode node = seed.GetTreeNode();
			// Once the surface is broken, it is not checked again; with a zone the zone decides,
			// and otherwise the finger must leave the node's plantable area.
			tree.brokeThroughSurface = zone != null ? zone.CheckBrokeThroughSurface(pos) : !node.CanPlant(pos);
		}
		if (tree.brokeThroughSurface && LevelState.Instance.allowTreenglish)
		{
			Vector2 offset = seed.fingerPos - seed.transform.position;
			if (!showingTreenglish)
			{
				GameGUI.Instance.ShowTreenglishEffect(seed.transform.position);
				showingTreenglish = true;
			}
			float angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
			// Example: a finger offset of (1.5, 0) gives angle 0, strength 1.5 / 3 = 0.5 and side
			// 0.5 + 1.5 / 6 = 0.75; offsets beyond 3 units clamp to full strength.
			GameGUI.Instance.UpdateTreenglishEffect(angle, Mathf.Clamp01(offset.magnitude / TREENGLISH_RANGE), Mathf.Clamp01(0.5f + offset.x / (2f * TREENGLISH_RANGE)));
		}
	}

	/// <summary>
	/// Lifting the finger plants the tree if the seed broke through the surface (its swing from
	/// the seed to the finger becomes the young tree's treenglish) and cancels it otherwise.
	/// </summary>
	void ReleaseSeed()
	{
		Seed s = seed;
		if (showingTreenglish)
		{
			GameGUI.Instance.HideTreenglishEffect();
			showingTreenglish = false;
		}
		if (s == null) return;
		Tree tree = s.myTree;
		bool planting = tree.brokeThroughSurface;
		if (planting && LevelState.Instance.allowTreenglish)
		{
			tree.treenglishSwipePower = (Vector2)(s.fingerPos - s.transform.position) * LevelState.Instance.GetTreenglishFactor();
			tree.treenglishSwipeTime = TREENGLISH_SWIPE_TIME;
			if (LevelState.Instance.isTutorialTreenglish) GameGUI.Instance.StopTutorialTreenglish();
		}
		s.StopDrag();
		if (!planting) return;

		Zone zone = s.GetZone();
		TreeNode node = s.GetTreeNode();
		if (zone != null) zone.Plant(tree);
		if (node != null) node.DecrementSeeds();
		s.DecayTree();
		LevelState.Instance.PlantedTree(this);
	}

	//--------------------
	// Rules and scores
	//--------------------
	public bool CanPrune()
	{
		if (disablePruningBranches) return false;
		if (GameGUI.Instance != null && GameGUI.Instance.isInMenu) return false;
		return !LevelState.Instance.IsFinishingLevel();
	}

	public bool AvailableSeeds()
	{
		foreach (Zone z in LevelState.Instance.zones)
		{
			if (z != null && z.AvailableSeeds()) return true;
		}
		foreach (TreeNode n in GameState.Instance.treeNodes)
		{
			// Tree nodes count only once discovered; zones have no such check.
			if (n.discovered && n.AvailableSeeds()) return true;
		}
		return false;
	}

	public void IncrementCuts() { numCuts++; }
	public int GetNumCuts() { return numCuts; }
	public void ClearCuts() { numCuts = 0; }

	public void UpdateFruitScore(int amount) { fruitScore += amount; }
	public void UpdateSecretScore(int amount) { secretScore += amount; }

	/// <summary>
	/// The player's part of restarting the level in place: fingers let go of swipes and camera.
	/// </summary>
	public void MagicRestart()
	{
		ReleaseSwipes();
		List<int> ids = new List<int>(fingers.Keys);
		foreach (int id in ids)
		{
			// Seed fingers are kept, so a seed being dragged during the restart can still be
			// released and planted.
			if (fingers[id] != Mode.Seed) fingers.Remove(id);
		}
		Cam.StopPanning();
	}

	public void PlaySound(AudioClip clip, float volume, float pitch)
	{
		// The pitch stays on the AudioSource, so later PlayOneShot calls also play at it.
		audio.pitch = pitch;
		audio.PlayOneShot(clip, volume);
	}

	public void PlayOneShot(AudioClip clip, float volume)
	{
		audio.PlayOneShot(clip, volume);
	}
}
