/*
 * Base behaviour for objects moved by iTween. It records the starting transform, optionally holds
 * its iTweenEvent until the intro has passed or the player has planted a tree and come close, then
 * caches the object's iTween components. Slow sets every cached tween's rate and tints the sprite;
 * LateUpdate undoes the slow on any frame in which Slow was not called again, so callers must call
 * Slow each frame to hold it. Rewind stops tweens, animates back to the start position, scale and
 * rotation over one second, and replays the event.
 */
using UnityEngine;
using System.Collections;

public class Moveable : LittleMissBehaviour
{
	public bool tweenWaitForIntro;
	public float delayAfterIntro;
	public bool tweenWaitForPlayer1;
	public float tweenWaitForPlayerProximity;
	public Color slowColor;
	public SpriteRenderer spriteOverride;
	public bool rewind;

	/// <summary>
	/// Subclasses can clear this so Slow and Unslow do nothing.
	/// </summary>
	protected bool canBeSlowed = true;

	protected iTweenEvent tweenEvent;
	/// <summary>
	/// Null until GetTweens finishes, so Slow and Unslow do nothing before then.
	/// </summary>
	protected iTween[] tweens = null;
	protected Color defaultColor;

	protected bool hasSlowed;
	protected bool resetSlow;
	
	protected SpriteRenderer sprite;		// use a different sprite renderer to change the tint, not the one on the game object
	
	protected Vector3 startPos;
	protected Vector3 startScale;
	protected Vector3 startRot;

	protected virtual void Awake()
	{
		startPos = transform.position;
		startScale = transform.localScale;
		startRot = transform.eulerAngles;

		if( spriteOverride != null ) sprite = spriteOverride;
		else if( spriteRenderer != null ) sprite = spriteRenderer;
		
		// Black is kept when no renderer is found; the tint calls also skip a null sprite.
		defaultColor = sprite != null ? sprite.color : Color.black;
	}

	protected virtual void Start()
	{
		tweenEvent = GetComponent<iTweenEvent>();
		// Either wait flag turns off autoplay and hands playback to PlayTween.
		if (tweenWaitForIntro || tweenWaitForPlayer1)
		{
			if (tweenEvent != null) tweenEvent.playAutomatically = false;
			StartCoroutine( PlayTween() );
		} 
		else if ( tweenEvent != null )
		{
			StartCoroutine( GetTweens() );
		}
	}

	protected IEnumerator GetTweens(float delay = 0f)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		
		// Waiting to the end of the frame lets iTween components started this frame be collected.
		yield return new WaitForEndOfFrame();

		tweens = GetComponents<iTween>();
	}

	protected void Destroy()
	{
		Destroy (this.gameObject);
	}
	
	protected IEnumerator PlayTween()
	{
		if (tweenWaitForIntro)
		{
			yield return new WaitForSeconds(1.5f);
			
			if ( delayAfterIntro > 0f )
				yield return new WaitForSeconds(delayAfterIntro);
		}

		if(tweenWaitForPlayer1)
		{
			// wait for player1 to plant its seed
			while(!GameState.Instance.player.plantedTree)
				yield return new WaitForSeconds(0.1f);
			
			// E.g. proximity 3: waits while the object is more than 3 units above the player's
			// scrollPos, polling every 0.1 s.
			if ( tweenWaitForPlayerProximity > 0f )
				while ( ((transform.position.y - GameState.Instance.player.scrollPos) > tweenWaitForPlayerProximity) )
					yield return new WaitForSeconds(0.1f);
		}
		
		if ( tweenEvent != null )
			tweenEvent.Play();
		
		StartCoroutine( GetTweens() );
	}
	
	protected virtual void LateUpdate()
	{
		/*
		 * resetSlow breaks here, but also in Flower
		 * to fix something wrong in this script or its inheritors, add Unslow() calls
		 * when necessary, as well as set resetSlow = false;
		 * because Slow() was called, and resetSlow will still be true here
		 * until you suppress resetSlow
		*/
		if (resetSlow)
		{
			Unslow();
		}
		
		resetSlow = true;
	}

	public void Slow(float rate)
	{	
		if(!canBeSlowed || tweens == null || tweens.Length == 0) return;
		
		// Marks this frame as slowed so the next LateUpdate keeps the slow.
		resetSlow = false;
		
		foreach( iTween tween in tweens )
		{
			tween.rate = rate;
		}

		// Tints only on the first Slow of a run so per-frame calls don't restart the 0.5 s colour
		// tween.
		if(!hasSlowed && sprite != null)
		{
			GameState.Instance.ColorTo( sprite.gameObject, slowColor, 0.5f );
		}
		
		hasSlowed = true;
	}

	public void Unslow()
	{
		if(!canBeSlowed || tweens == null || tweens.Length == 0) return;
		
		foreach( iTween tween in tweens )
			tween.rate = 1f;

		if(hasSlowed && sprite != null)
		{
			GameState.Instance.ColorTo( sprite.gameObject, defaultColor, 0.5f );
		}

		hasSlowed = false;
	}

	public void Rewind()
	{
		if (!rewind)
			return;

		StartCoroutine( Rewind_Internal() );
	}
	
	private IEnumerator Rewind_Internal()
	{
		iTween.Stop(this.gameObject);
		LeanTween.cancel(this.gameObject);
		// rewind back to where we started
		float time = 1f;
		
		// Only properties that changed get a return tween; all share the 1 s duration awaited
		// below.
		if( transform.position != startPos )
			iTween.MoveTo(this.gameObject, iTween.Hash(
                "position", startPos, 
                "time", time, 
                "easetype", iTween.EaseType.easeInOutExpo
			));

		if( transform.localScale != startScale )
			iTween.ScaleTo(this.gameObject, iTween.Hash(
				"scale", startScale,
                "time", time,
                "easetype", iTween.EaseType.easeInOutExpo
			));

		if( transform.eulerAngles != startRot )
			iTween.RotateTo(this.gameObject, iTween.Hash(
				"rotation", startRot,
                "time", time,
                "easetype", iTween.EaseType.easeInOutExpo
			));

		yield return new WaitForSeconds( time );

		if ( tweenEvent != null )
			tweenEvent.Play();

		StartCoroutine( GetTweens() );
	}
}
