/*
 * A sliding gate. Its pivot tweens along local X between 0 (closed) and moveDist (open), and a
 * slide sound plays with each move and then fades out. The gate is in GameState's gate list for
 * its lifetime and can flip once when the player plants a tree. Rewind brings it back to its start
 * state at double speed without firing onOpen or onClose. The shared rewind flag is set just
 * before Open or Close, and each of them clears it, so it affects only that one call.
 */
using UnityEngine;
using System.Collections;

public class Gate : LittleMissBehaviour 
{
	/// <summary>
	/// Fraction of the long piece left showing when open, so a slide covers 90% of its width.
	/// </summary>
	const float LIP_RATIO = 0.1f;

	public bool startOpen = false;
	public bool toggleOnPlant = false;
    public MOVE_TYPE moveType;
    public Transform longPiece;
    public Transform pivot;
	public Signal onOpen;
	public Signal onClose;
    public Shadow closedHackShadow;

	public float openTime = 3;		// seconds
	public float closeTime = 3;		// seconds

	[HideInInspector]
	public bool isOpen;

	private float moveDist;
	private bool rewind = false;
	private float defaultVolume;
	private IEnumerator soundRoutine;
	private IEnumerator toggleRoutine;

    // --------------------------------------------------
    void Awake()
    {
        defaultVolume = audio.volume;
        isOpen = startOpen;

        switch (moveType)
        {
			// Only the two slide types set moveDist; any other type leaves it 0, so the gate stays
			// put. Example: a long piece of x scale 4 gives 4 * 0.9 = 3.6, negative for a left
			// slide.
			case MOVE_TYPE.SLIDE_LEFT: moveDist = -longPiece.localScale.x * (1f - LIP_RATIO); break;
			case MOVE_TYPE.SLIDE_RIGHT: moveDist = longPiece.localScale.x * (1f - LIP_RATIO); break;
        }

        if (startOpen)
            pivot.Translate(moveDist, 0, 0);

		if (toggleOnPlant)
		{
			toggleRoutine = WaitToToggle();
			StartCoroutine(toggleRoutine);
		}
    }

    // --------------------------------------------------
    void Start()
    {
        // OnDestroy removes the gate again, so the list holds only live gates.
        GameState.Instance.gates.Add(this);
    }

	// --------------------------------------------------
	IEnumerator WaitToToggle()
	{
		yield return new WaitForSeconds(0.1f);

		// Polls every 0.1 s; the loop also ends if rewind is true at a poll.
		while (!GameState.Instance.player.plantedTree && !rewind)
			yield return new WaitForSeconds(0.1f);

		if (isOpen)
			Close();
		else
			Open();
	}

    // --------------------------------------------------
    void OnDestroy()
    {
        GameState.Instance.gates.Remove(this);
    }

    // --------------------------------------------------
    void Update ()
    {
        if (closedHackShadow != null)
        {
            bool isTweening = LeanTween.isTweening(pivot.gameObject);
            // The shadow shows only when the gate is fully closed, so it stays hidden while open
            // and during any pivot tween, including the closing one.
            bool shouldBeActive = !isTweening && !isOpen;

            if (closedHackShadow.gameObject.activeInHierarchy != shouldBeActive)
                closedHackShadow.gameObject.SetActive(shouldBeActive);
        }
    }

    // --------------------------------------------------
    [Signal]
    void Open()
    {
        // Opening an open gate only clears rewind, so a leftover flag can't halve the next move or
        // silence its signal.
        if (isOpen)
        {
            rewind = false;
            return;
        }
        
        isOpen = true;
        // Cancelling first lets a reversal start from wherever the pivot is mid-slide.
        LeanTween.cancel(pivot.gameObject);
		// A rewind move takes half the time: openTime 3 gives 1.5 s.
		float time = rewind ? openTime / 2f : openTime;
        LeanTween.moveLocalX(pivot.gameObject, moveDist, time).setEase(LeanTweenType.easeInOutQuad);
		PlaySound(time);

		if (!rewind) // Hack: stop trigger firing on "rewinding" (shouldn't be open)
			onOpen.Invoke();

		rewind = false;
    }
    
    // --------------------------------------------------
    [Signal]
    void Close()
    {
        if (!isOpen)
        {
            rewind = false;
            return;
        }
        
        isOpen = false;
        LeanTween.cancel(pivot.gameObject);
		float time = rewind ? closeTime / 2f : closeTime;
        LeanTween.moveLocalX(pivot.gameObject, 0, time).setEase(LeanTweenType.easeInOutQuad);
		PlaySound(time);

		if (!rewind) // Hack: stop trigger firing on "rewinding" (shouldn't be closed)
			onClose.Invoke();

		rewind = false;
    }

    // --------------------------------------------------
    public void Rewind()
    {
        StartCoroutine(Rewind_Internal());
    }
	
    // --------------------------------------------------
    IEnumerator Rewind_Internal()
    {
        // Only a gate away from its start state moves. The wait still covers the full time,
        // although the rewind move takes only half.
        if (startOpen && !isOpen)
        {
			rewind = true;
            Open();
            yield return new WaitForSeconds(openTime);
        }
        else if (!startOpen && isOpen)
        {
			rewind = true;
            Close();
            yield return new WaitForSeconds(closeTime);
        }

		// Re-arms the plant trigger after the rewind, because the earlier wait may already have
		// fired. A wait still polling is stopped first, so only one toggles.
		if (toggleOnPlant)
		{
			if (toggleRoutine != null)
				StopCoroutine(toggleRoutine);
			toggleRoutine = WaitToToggle();
			StartCoroutine(toggleRoutine);
		}
    }

    // --------------------------------------------------
	void PlaySound(float time)
    {
		// sound:
		if (soundRoutine != null)
			StopCoroutine(soundRoutine);

		// Keeping a handle lets the next move stop this routine before its pending fade can cut
		// that sound off.
		soundRoutine = PlaySound_Internal(time);
		StartCoroutine(soundRoutine);
    }

    // --------------------------------------------------
    IEnumerator PlaySound_Internal(float time)
    {
        // A fade from the last move may still be running; it is stopped so it can't mute this one.
        iTween.Stop(gameObject);
        audio.Stop();
        audio.volume = defaultVolume;
        audio.Play();

        // Full volume lasts until half a second after the move ends, then it fades over 1 s and
        // stops. With a 3 s move the fade starts at 3.5 s and silence comes at 4.5 s.
        yield return new WaitForSeconds(time + 0.5f);
        iTween.Stop(gameObject);
        iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 1f));
        yield return new WaitForSeconds(1f);
        audio.Stop();
    }
}
