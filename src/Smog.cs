/*
 * Makes a shadow that never re-aims toward the sun and is flagged as smog.
 */
using UnityEngine;

public class Smog : Shadow {
	protected override void Awake () {
		base.Awake();
		fixedShadow = true;
		isSmog = true;
	}

	protected override void Update () {
		base.Update();
	}
}
