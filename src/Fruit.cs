/*
 * Runs one pooled flower on a tree branch, from spawning to recycling. Setup stores the branch and
 * flags, and then Setup_Internal waits out an optional hidden delay, registers the flower in
 * GameState and on the tree's counters, picks its colour and sound, and blooms it. After that,
 * Infect and Lose drop it and reverse the counts, StartWin makes it blink through Update, and
 * FinishWinLevel or Blow_Internal flies its petals to a star. All exits meet in RecycleMe, and
 * OnEnable restores the defaults that Awake captured, so a reused instance starts clean.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Fruit : LittleMissBehaviour
{
	/// <summary>
	/// Random scale factor range applied to defaultScale at spawn: with defaultScale 1 and a roll
	/// of 1.2, both localScale and currScale become 1.2.
	/// </summary>
	private const float MIN_SIZE = 0.9f;
	private const float MAX_SIZE = 1.4f;
	
	/// <summary>
	/// BLINK_IN_TIME is the grow-and-brighten phase and also the latest random start offset in
	/// StartWin. BLINK_OUT_TIME is the return phase, and it also sets how long after the win time
	/// the blow sound may play.
	/// </summary>
	private const float BLINK_IN_TIME = 0.5f;
	private const float BLINK_OUT_TIME = 1.5f;
	
	public SpriteRenderer [] petals;
	public SpriteRenderer stamenBase;
	public SpriteRenderer [] stamenFilaments;
	public Color bonusColor;
	public Color bonusGrowthColor;
	public Color reserveColor;
	public Color dropColor;
	public Color stamenDropColor;
	
	public Color secretColor;
	public Color secretStamenColor;
	public Color secretFilamentColor;
	
	public ParticleSystem bonusEffectPrefab;
	
	public AnimationCurve petalScaleCurve;
	
	[HideInInspector]
	public bool recycled = false;
	[HideInInspector]
	public bool delaying = false; // true when fruit is in the delaying stage before generating (it should be hidden from other monsters)
	
	private TreeBranch branch;
	private bool infected;
	private bool lost;
	private bool bonusFromGodRay; // is fruit created by the godray ?
	private bool reserve; // is fruit type is reserve?
	private bool startWin;
	private bool bonusFromGrowth;
	private bool bonusFromSecret;
	
	/// <summary>
	/// Static counter shared by every Fruit: each successful spawn takes the current value as its
	/// id and increments it, and OnDestroy decrements it with a floor of 0.
	/// </summary>
	public static int uniqueIdx = 0;
	
	// defaults
	private float defaultScale;
	private float defaultStamenScale;
	/// <summary>
	/// Scale, colour and sorting order are read from the first petal or filament only, so every
	/// petal is reset to those shared values; positions and angles are kept per petal.
	/// </summary>
	private float defaultPetalScale;
	private List<Vector3> defaultPetalPositions;
	private List<Vector3> defaultPetalAngles;
	
	private float currScale; // used when returning the fruit from a bonus scale

	
	// used to return to normal state when dying
	private Sprite defaultSprite;
	private Color defaultColor;
	private Color defaultPetalColor;
	private Color defaultFilamentColor;
	private int defaultPetalOrder, defaultStamenOrder, defaultFilamentOrder;
	
	[HideInInspector]
	public float distOnBranch; // the distance at which the fruit will reach on its branch, for positioning it.
	private bool hasDoneRedistEffect;
	
	/// <summary>
	/// Static, so the ping-pong direction of sound variant 5 is shared by all flowers rather than
	/// kept per flower.
	/// </summary>
	private static bool ascending = true;
	
	/// <summary>
	/// Values 10 to 14 are used as the pitch exponent index in variant 0, giving pitches between
	/// 0.5*2^2 = 2 and 0.5*2^2.8 ≈ 3.48.
	/// </summary>
	private static int [] randomSoundOrder = new int [] { 14, 10, 12, 13, 11 }; // set randomly because sounds are terrible
	
	private bool hasSetLostColor = false;
	
	[HideInInspector]
	public bool isRed; // set when this has been solved by a ladybug. should be used by heart (we don't want it to regenerate the player's score)

	private bool isBlowing = false;
	
	[HideInInspector]
	public int id;
	
	/// <summary>
	/// Star that receives this flower's petals; it stays null when the level has no stars score.
	/// </summary>
	private Star myStar;
	
	/// <summary>
	/// Captures the prefab's authored look once so that OnEnable can restore it each time the
	/// pooled object is reused.
	/// </summary>
	private void Awake ()
	{
		defaultSprite = stamenBase.sprite;
		defaultColor = stamenBase.color;
		defaultStamenOrder = stamenBase.sortingOrder;
		
		defaultScale = currScale = transform.localScale.x;
		defaultStamenScale = stamenBase.transform.localScale.x;
		
		if (petals.Length > 0)
		{
			defaultPetalScale = petals [0].transform.localScale.x;
			defaultPetalColor = petals [0].color;
			defaultPetalOrder = petals [0].sortingOrder;
		}
		
		defaultPetalPositions = new List<Vector3>(petals.Length);
		defaultPetalAngles = new List<Vector3>(petals.Length);
		
		for (int i = 0; i < petals.Length; ++i)
		{
			defaultPetalPositions.Add(petals [i].transform.localPosition);
			defaultPetalAngles.Add(petals [i].transform.localEulerAngles);
		}
		
		// Buffer filled by BlinkIn and read by BlinkOut, sized to the petal count.
		prevPetalsColors = new Color [petals.Length];
		
		if (stamenFilaments.Length > 0)
		{
			defaultFilamentColor = stamenFilaments [0].color;
			defaultFilamentOrder = stamenFilaments [0].sortingOrder;
		}
	}
	
	/// <summary>
	/// Keeps the static id counter in step when flower objects are destroyed rather than recycled.
	/// </summary>
	private void OnDestroy ()
	{
		--uniqueIdx;
		if (uniqueIdx < 0)
			uniqueIdx = 0;
	}
	
	/// <summary>
	/// Resets per-life state on every pool reuse; the Setup flags for growth and secret bonuses are
	/// overwritten by the next Setup call instead.
	/// </summary>
	private void OnEnable ()
	{
		recycled = delaying = false;
		infected = lost = bonusFromGodRay = reserve = startWin = false;
		
		stamenBase.sprite = defaultSprite;
		stamenBase.color = defaultColor;
		stamenBase.sortingOrder = defaultStamenOrder;
		stamenBase.transform.localScale = Vector3.one * defaultStamenScale;
		for (int i = 0; i < petals.Length; ++i)
		{
			petals [i].gameObject.SetActive(true);
			petals [i].transform.localScale = Vector3.one * defaultPetalScale;
			petals [i].color = defaultPetalColor;
			petals [i].sortingOrder = defaultPetalOrder;
			petals [i].transform.localPosition = defaultPetalPositions [i];
			petals [i].transform.localEulerAngles = defaultPetalAngles [i];
		}
		
		for (int i = 0; i < stamenFilaments.Length; ++i)
		{
			stamenFilaments [i].gameObject.SetActive(true);
			stamenFilaments [i].color = defaultFilamentColor;
			stamenFilaments [i].sortingOrder = defaultFilamentOrder;
		}
		
		transform.localScale = Vector3.one * defaultScale;
		
		hasSetLostColor = hasDoneRedistEffect = false;
		
		isRed = false;
		
		isBlowing = false;

		myStar = null;
		
		blinkRoutine = null;
		startBlinkTime = -1;
		isBlinkingIn = false;
	}
	
	/// <summary>
	/// Entry point after spawning from the pool: it only stores the arguments, and all visible work
	/// happens in the Setup_Internal coroutine, so effects start only after the optional delay.
	/// </summary>
	public void Setup (TreeBranch _branch, float _distOnBranch, bool _bonusFromGodRay = false, bool _reserve = false, float delay = 0, bool _bonusFromGrowth = false, bool _bonusFromSecret = false)
	{
		branch = _branch;
		distOnBranch = _distOnBranch;
		bonusFromGodRay = _bonusFromGodRay;
		reserve = _reserve;
		bonusFromGrowth = _bonusFromGrowth;
		
		bonusFromSecret = _bonusFromSecret;
		
		StartCoroutine(Setup_Internal(delay));
	}
	
	/// <summary>
	/// Guards against running on an instance that was recycled between Setup and the first
	/// coroutine step.
	/// </summary>
	private IEnumerator Setup_Internal (float delay = 0)
	{
		if (recycled) // failsafe
			yield break;
		
		transform.localScale = Vector3.one * defaultScale * Random.Range(MIN_SIZE, MAX_SIZE);
		
		transform.parent = branch.containerTransform;
		
		currScale = transform.localScale.x;
		
		// While delaying, the flower is shrunk to zero and flagged so other monsters ignore it.
		// Lose called during this time only sets lost, and the check after the wait then recycles
		// it without any score change.
		if (delay > 0)
		{
			delaying = true;
			Vector3 scale = transform.localScale;
			transform.localScale = Vector3.zero;
			
			yield return new WaitForSeconds(delay);
			
			delaying = false;
			transform.localScale = scale;
			
			if (lost || infected || !branch.CanStillSpawnFruit(bonusFromGrowth))
			{
				RecycleMe();
				yield break;
			}
			
			// Godray flowers are discarded if the branch left the godray during the delay.
			if (bonusFromGodRay && !branch.IsInGodRay()) // we twitched out of the godray, should be recycled
			{
				RecycleMe();
				yield break;
			}
		}
		
		if (bonusFromGodRay)
			branch.HighlightGodray();

		// The id is assigned only once the flower really appears, so delayed flowers that get
		// recycled never take one.
		id = uniqueIdx;
		++uniqueIdx;
		
		GameState.Instance.fruit.Add(this);

		
		// myStar stays null when there is no stars score, yet the secret branch below dereferences
		// it, so it relies on starsScore being set.
		if (LevelState.Instance.starsScore != null)
			myStar = LevelState.Instance.starsScore.GetStar(id, bonusFromSecret);
			
		PlaySound();
		
		// Random tilt: X in -10..55, Y in -55..55 and a full Z spin, so neighbouring flowers face
		// different ways.
		transform.eulerAngles = new Vector3(Random.Range(-10f, 55f), Random.Range(-55f, 55f), Random.Range(0f, 360f));
		
		// Godray and growth bonuses start at twice defaultScale and shrink to their rolled
		// currScale over one second; for example, they go from 2.0 to 1.2.
		if (bonusFromGodRay)
		{
			SetPetalsColor(bonusColor);
			transform.localScale = Vector3.one * defaultScale * 2;
			LeanTween.scale(gameObject, Vector3.one * currScale, 1f); // this should be the only SCALE hook anywhere !
		}
		else if (reserve)
			SetPetalsColor(reserveColor);
		else if (bonusFromGrowth)
		{
			SetPetalsColor(bonusGrowthColor);
			transform.localScale = Vector3.one * defaultScale * 2;
			LeanTween.scale(gameObject, Vector3.one * currScale, 1f); // this should be the only SCALE hook anywhere !
		}
		else if (bonusFromSecret)
		{
			myStar.Reveal();
			
			SetPetalsColor(secretColor);
			stamenBase.color = secretStamenColor;
			
			for (int i = 0; i < stamenFilaments.Length; ++i)
				stamenFilaments [i].color = secretFilamentColor;
		}
		
		// These counter updates are mirrored exactly in Lose: the total always changes, the
		// regular total only for non-reserve, non-bonus flowers, and the fruit score only for
		// flowers that are not red and not secret.
		branch.tree.currentFruitTotal++;
		
		if (!reserve && !bonusFromGodRay && !bonusFromGrowth)
			branch.tree.currentRegularFruitTotal++;
		
		if (!isRed && !bonusFromSecret)
			branch.tree.player.UpdateFruitScore(1);
		
		if (bonusFromSecret)
			branch.tree.player.UpdateSecretScore(1);
		
		// Flowers that appear after the level is won join the win blink at once.
		if (LevelState.Instance.HasWonLevel()) // happens when fruit appears again, after winning the level
			StartWin();
			
		Bloom();
		
		// Secret flowers blow away on their own 1.33 to 2.5 seconds after blooming, unless the
		// game is finished. Reseeding the global Random with the frame count affects every later
		// Random call.
		if (bonusFromSecret && !GameState.Instance.HasFinishedGame())
		{
			Random.seed = Time.frameCount;
			yield return new WaitForSeconds(Random.Range(1.33f, 2.5f));
			StartCoroutine(Blow_Internal());
		}
		
		// With autoReleasePetals, a further 2 to 5 second wait is followed by a blow, and for a
		// secret flower that has already blown, the isBlowing guard makes this second start a
		// no-op.
		if (LevelState.Instance.autoReleasePetals)
		{
			yield return new WaitForSeconds(Random.Range(2f, 5f));
			StartCoroutine(Blow_Internal());
		}
	}
	
	/// <summary>
	/// A time of zero or less sets colours instantly; a positive time hands each petal to
	/// GameState's colour tween.
	/// </summary>
	private void SetPetalsColor (Color color, float time = 0)
	{
		if (time <= 0)
		{
			for (int i = 0; i < petals.Length; ++i)
				petals [i].color = color;
		}
		else
			for (int i = 0; i < petals.Length; ++i)
				GameState.Instance.ColorTo(petals [i].gameObject, color, time);
	}
	
	/// <summary>
	/// Starts the stamen at 0.25 scale and the petals at 90 degrees on X, then tweens both open
	/// over a shared 0.6 to 1.2 seconds, with each petal settling at a 10 to 30 degree base angle
	/// plus or minus 10 degrees.
	/// </summary>
	private void Bloom ()
	{
		float bloomTime = Random.Range(0.6f, 1.2f);
		
		Vector3 fullScale = stamenBase.transform.localScale;
		stamenBase.transform.localScale = 0.25f * Vector3.one;
		LeanTween.scale(stamenBase.gameObject, fullScale, bloomTime).setEase(LeanTweenType.easeInOutQuad);
		
		float angle = Random.Range(10f, 30f);
		for (int i = 0; i < petals.Length; ++i)
		{
			var petal = petals [i];
			
			var angles = petal.transform.localEulerAngles;
			angles.x = 90;
			petal.transform.localEulerAngles = angles;
			
			angles.x = angle + Random.Range(-10f, 10f);
			
			float z = petal.transform.position.z;
			Color c = Color.Lerp(Color.black, petal.color, 0.9f); 
			
			// Petals with a world Z above zero are darkened toward 90% brightness and shrunk
			// toward 0.55 by z/0.01, which Lerp clamps. At z = 0.005 the change is halfway; at
			// 0.01 or more it is complete.
			if (z > 0)
			{
				petal.color = Color.Lerp(petal.color, c, z / 0.01f);
				petal.transform.localScale = Mathf.Lerp(defaultPetalScale, 0.55f, z / 0.01f) * Vector3.one;
			}
			
			LeanTween.rotateLocal(petal.gameObject, angles, bloomTime).setEase(LeanTweenType.easeInOutQuad);
		}
		
		// Outside the first level, a 5% chance gives the flower negative sorting orders (petals
		// -5, stamen -6, filaments -7), keeping petals above stamen above filaments.
		if (!GameState.Instance.IsFirstLevel() && Random.value < 0.05f)
		{
			foreach (SpriteRenderer petal in petals)
				petal.sortingOrder = -5;
			
			stamenBase.sortingOrder = -6;
			for (int i = 0; i < stamenFilaments.Length; ++i)
				stamenFilaments [i].sortingOrder = -7;
		}
	}
	
	private void PlaySound ()
	{
		// The flower's id keeps flowers spawned on the same frame from sharing a sequence.
		Random.seed = Time.frameCount + id;
		
		float baseFrequency = 0.5f; // fixed point for all pitch computations
		
		// The player's fruit score is the sequence position for variants 0, 2 and 4; variants 3
		// and 5 use the flower id instead.
		int currIndex = GameState.Instance.player.fruitScore;
		
		switch (GameState.flowerSoundVariant)
		{
		case 0:  // diatonic
			audio.clip = LevelState.Instance.fruitClips [0];
			
			if (bonusFromGodRay)
				audio.clip = LevelState.Instance.fruitBonusClips [0];
			else if (bonusFromSecret)
			{
				currIndex = randomSoundOrder [id % randomSoundOrder.Length];
				audio.clip = LevelState.Instance.fruitSecretClips [0];
			}
			
			// Variant 0 pitch is 0.5*2^(index/5): index 5 gives 1.0 and index 10 gives 2.0. Past
			// 12 the index wraps into randomSoundOrder, so 17 gives 17 % 5 = 2, then 12, and a
			// pitch of about 2.64.
			if (currIndex > 12)
				currIndex = randomSoundOrder [currIndex % randomSoundOrder.Length];
			
			audio.pitch = baseFrequency * Mathf.Pow(2, currIndex / 5f);
			break;
		case 1: // 20 random sounds
			audio.pitch = 1f;
			audio.clip = LevelState.Instance.fruitClips [Random.Range(0, LevelState.Instance.fruitClips.Length)];
			break;
		case 2: // 20 cyclic sounds
			int idx = currIndex % LevelState.Instance.fruitClips.Length;
			audio.clip = LevelState.Instance.fruitClips [idx];
			break;
		// With 8 clips, ids 0 to 7 play clips 0 to 7 at pitch 0.5, ids 8 to 15 replay them at
		// pitch 1, and from id 16 a random clip is chosen.
		case 3: // 8 cyclic  sounds up, and then random
			currIndex = id;
			if (currIndex < LevelState.Instance.fruitClips.Length * 2)
			{
				idx = currIndex % LevelState.Instance.fruitClips.Length;
				audio.pitch = 0.5f;
				if (currIndex >= LevelState.Instance.fruitClips.Length)
					audio.pitch = 1f;
			}
			else
				idx = Random.Range(0, LevelState.Instance.fruitClips.Length);
				
			audio.clip = LevelState.Instance.fruitClips [idx];
			break;
		case 4: // 20 cyclic sounds in ascending order
			// Each full pass through the clips doubles the pitch: with 20 clips, score 25 gives
			// octave 1, clip 5 and pitch 1.0.
			int octave = currIndex / LevelState.Instance.fruitClips.Length;
			idx = currIndex % LevelState.Instance.fruitClips.Length;
			
			audio.pitch = 0.5f * Mathf.Pow(2, octave);
			audio.clip = LevelState.Instance.fruitClips [idx];
			break;
		case 5: // ping pong on octaves
			currIndex = id;
			// PingPong of id/clipCount over 0..3, truncated, rises through octaves 0 to 2 and back
			// down. Only an exact 3 (id 30 with 10 clips) flips the shared direction to descending
			// and is clamped to 2; reaching octave 0 flips it back.
			octave = (int)Mathf.PingPong((float)currIndex / LevelState.Instance.fruitClips.Length, 3);
			
			if (ascending && octave == 3)
			{
				ascending = false;
				octave = 2;
			}
			else if (!ascending && octave == 0)
				ascending = true;
				
			idx = currIndex % LevelState.Instance.fruitClips.Length;
			// While descending, the clip order is mirrored, so with 10 clips index 3 becomes 6.
			if (!ascending)
				idx = LevelState.Instance.fruitClips.Length - idx - 1; // mirrored sounds
			
			audio.pitch = 0.5f * Mathf.Pow(2, octave);
			
			audio.clip = LevelState.Instance.fruitClips [idx];
			break;
		}
		
		audio.volume = Random.Range(0.15f, 0.3f);
		audio.Play();
	}
	
	private void Update ()
	{
		// Lost flowers fade their petals to dropColor over half a second, once per life, on the
		// first frame after lost is set.
		if (lost && !hasSetLostColor)
		{
			SetPetalsColor(dropColor, 0.5f);
			stamenBase.color = stamenDropColor;
			hasSetLostColor = true;
		}
		
		// A two-step blink timer: the first frame at or after startBlinkTime starts BlinkIn, and
		// once BLINK_IN_TIME more has passed, BlinkOut runs and the timer resets to -1.
		if (startBlinkTime != -1 && Time.time >= startBlinkTime)
		{
			if (!isBlinkingIn)
			{
				isBlinkingIn = true;
				BlinkIn();
			}
			else if (Time.time >= startBlinkTime + BLINK_IN_TIME)
			{
				isBlinkingIn = false;
				startBlinkTime = -1;
				BlinkOut();
			}
		}
	}
	
	/// <summary>
	/// Spawns at most one redistribution effect per lost, non-bonus flower, aimed at targetFruit.
	/// It returns true only when an effect was actually spawned, so callers can count successes.
	/// </summary>
	public bool RedistEffect (Fruit targetFruit, float time)
	{
		if (!lost || hasDoneRedistEffect || IsBonus() || targetFruit == null)
			return false;
		
		if (branch == null || branch.tree == null || branch.tree.parms.fruitRedistEffectPrefab == null)
			return false;
		FruitRedistEffect effect = branch.tree.parms.fruitRedistEffectPrefab.Spawn(transform.position);
		
		effect.Setup(targetFruit, time);
		
		hasDoneRedistEffect = true;
		
		return true;		
	}
	
	public bool IsReserve ()
	{
		return reserve;
	}
	
	public bool IsBonus ()
	{
		return bonusFromGodRay || bonusFromGrowth;
	}
	
	/// <summary>
	/// Infection darkens the stamen to a random shade between black and mid-grey, but a flower
	/// already blowing keeps its look. A flower marked startWin blows away instead of falling.
	/// </summary>
	public void Infect ()
	{
		if (isRed) // because of a ladybug, the current branch can't tell if this has been here or infect on another branch, so we double check with this field
			return;
		
		infected = true;
		
		// tween down, then recycle
		if (!isBlowing)
		{
			stamenBase.color = Color.Lerp(Color.black, new Color(0.5f, 0.5f, 0.5f), Random.value);
			
			// if we're the last fruit before win, we should start the win march
			if (startWin)
			{
				StartCoroutine(Blow_Internal());
				return;
			}
		}
		
		StartCoroutine(Infect_Internal());
	}
	
	/// <summary>
	/// Leaves the branch list and the parent at once, then after up to 0.2 seconds counts as lost
	/// with infected true, so no reserve credit is given.
	/// </summary>
	private IEnumerator Infect_Internal ()
	{
		if (branch != null)
			branch.myFruit.RemoveSwapLast(this);
		
		transform.parent = null;
		
		yield return new WaitForSeconds(Random.Range(0, 0.2f));
		
		Lose(true);
		
		float dist = 10;
		Vector3 fallPos = transform.position - Vector3.up * dist;
		
		// The fall time follows free fall over 10 units, sqrt(2*10/9.81) ≈ 1.43 seconds, with
		// easeInQuad giving it acceleration.
		float time = Mathf.Sqrt(2 * dist / 9.81f);
		LeanTween.move(gameObject, fallPos, time).setEase(LeanTweenType.easeInQuad);
		LeanTween.rotateZ(gameObject, Random.Range(-360f, 360f), time).setEase(LeanTweenType.easeInQuad);
		
		yield return new WaitForSeconds(time);
		
		RecycleMe();
	}
	
	private IEnumerator Cleanup ()
	{
		yield return new WaitForSeconds(Random.Range(5f, 10f));
		GameState.Instance.ColorTo(stamenBase.gameObject, Color.clear, 3);
		yield return new WaitForSeconds(3);
		RecycleMe();
	}
	
	/// <summary>
	/// Calling this twice, or with no branch set, does nothing. A flower in the win march blows
	/// instead of being counted as lost.
	/// </summary>
	public void Lose (bool infected = false)
	{
		if (branch == null || lost)
			return;
		
		if (startWin) // no lose .. we can start the win march now 
		{
			StartCoroutine(Blow_Internal());
			return;
		}
		
		lost = true;
		
		if (delaying) // not yet counted towards score
			return;
		
		// Only ordinary losses may feed the tree's reserve; infected losses skip it.
		if (!infected)
			Reserve();
		
		branch.tree.currentFruitTotal--;
		
		if (!reserve && !bonusFromGodRay && !bonusFromGrowth)
			branch.tree.currentRegularFruitTotal--;
		
		if (!isRed && !bonusFromSecret)
			branch.tree.player.UpdateFruitScore(-1);
		
		if (bonusFromSecret)
			branch.tree.player.UpdateSecretScore(-1);
	}
	
	/// <summary>
	/// Adds one to the tree reserve unless the flower is a godray or growth bonus, or it sits on a
	/// minibranch deeper than the tree's maxDepth and is not already a reserve flower.
	/// </summary>
	private void Reserve () // can this fruit become reserve ?
	{
		if (IsBonus()) // godray / growth bonus fruit should never become reserve
			return;
		
		if (branch.IsOnMinibranch() && branch.depth > branch.tree.maxDepth && !reserve)
			return;
		
		branch.tree.FruitReserveAdd(1);
	}
	
	/// <summary>
	/// Infected, lost and secret flowers are not cashed in. Each other flower adds one to the
	/// tree's cashed-in count and schedules its blink 0 to 0.5 seconds ahead, so the blinks look
	/// loosely in sync.
	/// </summary>
	public void StartWin ()
	{
		if (infected || lost || bonusFromSecret)
			return;
		
		startWin = true;
		branch.tree.UpdateFruitCashedIn(1);

		startBlinkTime = Time.time + Random.Range(0f, BLINK_IN_TIME);
	}
	
	private IEnumerator blinkRoutine = null;
	private float startBlinkTime = -1; // used to time this fruit startBlink command so that all petals will blink at roughly the same time
	private Color [] prevPetalsColors;
	private bool isBlinkingIn = false;
	
	public void FinishWinLevel ()
	{
		StartCoroutine(Blow_Internal());
	}
	
	/// <summary>
	/// Saves the current petal colours, then over BLINK_IN_TIME grows the flower to 1.75 times
	/// currScale, moves the stamen 75% toward white and moves every petal 50% toward white, using
	/// the first petal's colour.
	/// </summary>
	private void BlinkIn ()
	{
		Color c1 = stamenBase.color;
		
		for (int i = 0; i < prevPetalsColors.Length; ++i)
			prevPetalsColors [i] = petals [i].color;
		
		Color c2 = Color.Lerp(c1, Color.white, 0.75f);
		Color c3 = Color.Lerp(prevPetalsColors [0], Color.white, 0.5f);
		
		Vector3 scale = Vector3.one * currScale * 1.75f; 
		LeanTween.scale(gameObject, scale, BLINK_IN_TIME);
		GameState.Instance.ColorTo(stamenBase.gameObject, c2, BLINK_IN_TIME);
		for (int i = 0; i < petals.Length; ++i)
			GameState.Instance.ColorTo(petals [i].gameObject, c3, BLINK_IN_TIME);
	}
	
	/// <summary>
	/// Returns to currScale and the saved petal colours, but the stamen goes back to the prefab's
	/// defaultColor rather than its colour before the blink.
	/// </summary>
	private void BlinkOut ()
	{
		LeanTween.scale(gameObject, Vector3.one * currScale, BLINK_OUT_TIME);
		GameState.Instance.ColorTo(stamenBase.gameObject, defaultColor, BLINK_OUT_TIME);
		for (int i = 0; i < petals.Length; ++i)
			GameState.Instance.ColorTo(petals [i].gameObject, prevPetalsColors [i], BLINK_OUT_TIME);
	}

	/// <summary>
	/// The isBlowing guard stops any second blow, and it also makes RecycleMe only unparent until
	/// this coroutine clears the flag at the end.
	/// </summary>
	private IEnumerator Blow_Internal ()
	{
		if (isBlowing)
			yield break;
		
		isBlowing = true;
		
		for (int i = 0; i < petals.Length; ++i)
			StartCoroutine(BlowPetal(petals [i]));
		
		for (int i = 0; i < stamenFilaments.Length; ++i)
			stamenFilaments [i].gameObject.SetActive(false);
		
		// The blow sound plays for secret flowers, or with a 50% chance for flowers that blow more
		// than BLINK_OUT_TIME after the level was won.
		if (bonusFromSecret || (LevelState.Instance.HasWonLevel() && Time.time >  LevelState.Instance.GetWinTime() + BLINK_OUT_TIME && Random.value < 0.5f))
		{
			if (audio.isPlaying)
				audio.Stop();
			
			// play flower destroy sound
			audio.clip = LevelState.Instance.fruitBlowClip;
			audio.volume = Random.Range(0.1f, 0.3f);
			audio.pitch = Random.Range(0.75f, 1.25f);
			audio.Play();
		}
		
		yield return new WaitForSeconds(1);
		
		float time = 1;
		
		if (blinkRoutine != null)
			StopCoroutine(blinkRoutine);
		
		// One second after the petals leave, any running stamen colour tween is stopped, so the
		// fade to transparent white and the growth to six times currScale are not overridden.
		GameState.Instance.StopColorLerp(stamenBase.gameObject);
		GameState.Instance.ColorTo(stamenBase.gameObject, new Color(1, 1, 1, 0), time);
		LeanTween.scale(stamenBase.gameObject, Vector3.one * currScale * 6, time);
		
		yield return new WaitForSeconds(8);
		
		isBlowing = false;
		RecycleMe();
	}
	
	// multiple instances of this will run
	private IEnumerator BlowPetal (SpriteRenderer petal)
	{
		// Petal launch delay grows with the score: score 30 gives up to lerp(2.5, 6, 0.5) = 4.25
		// seconds, clamped from score 60. The first level uses a fixed 0 to 4 seconds.
		float maxWaitTime = Mathf.Lerp(2.5f, 6f, GameState.Instance.player.fruitScore / 60f);
		float waitTime = Random.Range(0f, maxWaitTime);
		
		if (GameState.Instance.IsFirstLevel())
			waitTime = Random.Range(0f, 4f);
			
		yield return new WaitForSeconds(waitTime);

		if (bonusFromGodRay)
			petal.color = bonusColor.SetAlpha(Random.Range(0.66f, 1f));
		else if (bonusFromGrowth)
			petal.color = bonusGrowthColor.SetAlpha(Random.Range(0.66f, 1f));
		else if (bonusFromSecret)
			petal.color = secretColor.SetAlpha(Random.Range(0.66f, 1f));
		else
			petal.color = new Color(1f, 1f, 1f, Random.Range(0.66f, 1f));



		// With no stars score the petals fly to where the score would sit.
		Vector3 targetPos = myStar != null ? myStar.transform.position : Vector3.up * 8.5f;
		
		float dist = Vector2.Distance(targetPos, petal.transform.position);
		
		float speed = Random.Range(1.4f, 2f);
		
		// Longer flights go faster: at distance 9.5 the factor is lerp(1, 3, 0.5) = 2. The factor
		// is clamped to 1 below distance 2 and to 3 above distance 17.
		if (GameState.Instance.IsFirstLevel())
			speed = Random.Range(0.5f, 1f);
		else
			speed *= Mathf.Lerp(1, 3, (dist - 2) / 15f);
		
		float time = dist / speed;
		
		// LTBezierPath for easing
		Vector2 diff = targetPos - petal.transform.position;
		
		Vector2 perp = Util.PerpindicularUnitVector(diff, true);
			
		// Wind X of ±50 maps to ±0.33 and values beyond are clamped, so 25 gives 0.165; the sign
		// is then flipped so the curve bows against the wind.
		float windFactor = LevelState.Instance.wind.x >= 0 ? Mathf.Lerp(0, 0.33f, LevelState.Instance.wind.x / 50f) : Mathf.Lerp(0, -0.33f, -LevelState.Instance.wind.x / 50f);
		
		windFactor *= -1; // we wanna go in the opposite direction
		
		// Two control points sit 25–40% and 60–75% of the way to the target, each pushed sideways
		// by a random 3–10% of the distance plus the wind offset.
		Vector3 midPoint1 = petal.transform.position + Random.Range(0.25f, 0.4f) * (Vector3) diff;
		midPoint1 += dist * (Util.RandomSign() * Random.Range(0.03f, 0.1f) + windFactor) * (Vector3) perp;
	
		Vector3 midPoint2 = petal.transform.position + Random.Range(0.6f, 0.75f) * (Vector3) diff;
		midPoint2 += dist * (Util.RandomSign() * Random.Range(0.03f, 0.1f) + windFactor) * (Vector3) perp;
	
		LTBezierPath ltPath = new LTBezierPath(new Vector3 [] { petal.transform.position, midPoint1, midPoint2, targetPos });
		
		LeanTween.move(petal.gameObject, ltPath.pts, time).setEase(LeanTweenType.easeInSine);
		LeanTween.scale(petal.gameObject, petal.transform.localScale * 0, time).setEase(petalScaleCurve);
		
		// Half of the petals fly straight and start fading at 15% of the flight; the other half
		// spin and fade from 75%. The fade lasts a quarter of the flight time.
		bool isSimple = Random.value > 0.5f;
		
		if (isSimple)
			yield return new WaitForSeconds(0.15f * time);
		else
		{
			StartCoroutine(RotatePetalAround(petal, time, speed));
			yield return new WaitForSeconds(0.75f * time);
		}
		
		GameState.Instance.ColorTo(petal.gameObject, petal.color.SetAlpha(0), 0.25f * time);
		
		// The star is fed when the fade starts, not when the petal reaches its target.
		if (myStar != null)
			myStar.FeedPetal();
	}
	
	/// <summary>
	/// Spins the petal about a point 0.035 units below it at 275 to 325 degrees per second, scaled
	/// by speed, for about the length of the flight.
	/// </summary>
	private IEnumerator RotatePetalAround (SpriteRenderer petal, float time, float speed)
	{
		float t = 0;
		
		float rotSpeed = speed * Random.Range(275f, 325f);
		
		while (t <= time)
		{
			t += Time.deltaTime;
			petal.transform.RotateAround(petal.transform.position + new Vector3(0, -0.035f, 0), Vector3.forward, rotSpeed * Time.deltaTime);
			yield return null;
		}
	}
	
	/// <summary>
	/// Shrinks the flower to zero over the given time and then recycles it, but not while it is
	/// part of the win march.
	/// </summary>
	public void Decay (float time)
	{
		if (startWin) // never decay a flower that's starting the win march !
			return;
		
		StartCoroutine(Decay_Internal(time));
	}
	
	private IEnumerator Decay_Internal (float time)
	{
		spriteRenderer.color = Color.Lerp(Color.black, new Color(0.5f, 0.5f, 0.5f), Random.value);
		LeanTween.scale(gameObject, Vector3.zero, time);
		
		yield return new WaitForSeconds(time);
		
		RecycleMe();	
	}
	
	/// <summary>
	/// Reentry after recycling does nothing, and a blowing flower is only unparented so it can
	/// finish flying. Otherwise it leaves the branch and global lists, stops its coroutines and
	/// colour tween, and returns to the pool, where OnEnable resets it.
	/// </summary>
	public void RecycleMe ()
	{
		if (recycled)  // INFECT, then being called by infect / lose again ... could happen because of the WaitForSeconds, and so the fruit would be infected/recycled twice
			return;
		
		if (isBlowing) // prevent recycling here
		{
			transform.parent = null;
			return;
		}
		
		if (branch != null)
			branch.myFruit.RemoveSwapLast(this);
		
		transform.parent = null;
		StopAllCoroutines();
		GameState.Instance.StopColorLerp(stamenBase.gameObject);
		recycled = true;
		GameState.Instance.fruit.RemoveSwapLast(this);
		
		this.Recycle();
	}
}
