using UnityEngine;
using System.Collections;
using System.Linq;

public class SplineSwipe : LittleMissBehaviour {

	public iTweenPath path;
	public float swipeTime = 0.2f;
	public float delayTime;
	public int numberKeyPressToPlay = -1;

	// HACK: Needed to support multicast, as a path is required to push the colliders outside simulation bounds
    // But we also need the path array for playing transitions.
	Vector3[] pathArray;

	// HACK: Allows multicasting non-reservable swipes
	static int numSplineSwipes = 0;
	int id;

	// Used for setting up paths
	void Awake(){
		// A static counter gives each instance its own path name so paths never collide. The
		// counter is never decremented.
		id = numSplineSwipes;
		path.pathName = "SplineSwipePath"+id;
		numSplineSwipes++;

		// Use path array for array playing
		pathArray = path.nodes.ToArray();
		for(int i=0; i<path.nodeCount; i++){
			// Every node of the played path is set to z = -2.
			pathArray[i].z = -2;
		}
	}

	// Use this for initialization
	IEnumerator Start () {
		// Key-triggered swipes skip autoplay and wait for their key in Update.
		if(numberKeyPressToPlay >= 0)
			yield break;

		yield return new WaitForSeconds(delayTime);
		StartCoroutine(Play());
	}

	IEnumerator Play(){
		// Always drives the player's first swipe. It is reserved before moving and released
		// afterwards.
		PlayerSwipe swipe = GameState.Instance.player.swipes[0];
		swipe.transform.position = pathArray[0];
		swipe.Reserve(0, pathArray[0]);
		iTween.MoveTo(swipe.gameObject, iTween.Hash("path",pathArray,"time",swipeTime, "easetype", iTween.EaseType.linear));
		// The extra 0.05 seconds lets the tween finish before the swipe is released.
		yield return new WaitForSeconds(swipeTime + 0.05f);

		swipe.Release();
	}

	void Update(){
		if(numberKeyPressToPlay >= 0 && Input.GetKeyDown(numberKeyPressToPlay.ToString())){
			StartCoroutine(Play());
		}
	}
}
