/*
 * Marks tree branches inside this trigger as under this wind volume, and plays the level's wind
 * leaves and sound: set up at start from the level's wind, faded in over two seconds and quieted
 * with vertical distance from the camera, until FadeOut hands the volume to a tween.
 */
using UnityEngine;

public class WindVolume : Trigger {
	private const float FADE_IN_DURATION = 2f;

	public ParticleSystem leaves;

	private float defaultVolume;

	private float spawnTime;
	private bool isFadingOut;

	private void Start() {
		this.Setup();
	}

	private void Setup() {
		this.spawnTime = Time.time;

		Vector2 wind = LevelState.Instance.wind;
		if (wind == Vector2.zero) {
			this.leaves.gameObject.SetActive(false);
		}
		else {
			this.defaultVolume = this.leaves.GetComponent<AudioSource>().volume = LevelState.Instance.GetWindVolume();
			if (wind.x > 0f) {
				// Wind blowing right moves the emitter to the left side, local x -10.
				Util.SetLocalPosX(this.leaves.transform, -10f);
			}
			this.leaves.startSpeed = LevelState.Instance.GetWindLeavesSpeed();
			this.leaves.emissionRate = LevelState.Instance.GetWindEmissionRate();

			this.leaves.GetComponent<AudioSource>().Play();
			// Starts quiet; Update fades it in from 0.05.
			this.leaves.GetComponent<AudioSource>().volume = 0.05f;
		}
	}

	protected override void TriggerEnter(TreeBranch treeBranch) {
		treeBranch.windVolume = this;

		base.TriggerEnter(treeBranch);
	}

	protected override void TriggerExit(TreeBranch treeBranch) {
		treeBranch.windVolume = null;

		base.TriggerExit(treeBranch);
	}

	protected override void TriggerExit(int index) {
		if (index < this.branchesInTrigger.Count) {
			this.branchesInTrigger[index].windVolume = null;

			base.TriggerExit(index);
		}
	}

	protected override void Update() {
		base.Update();

		// Keeps Update from overwriting the fade-out tween.
		if (this.isFadingOut) {
			return;
		}

		float fadeInVolumeMultiplier = Mathf.Lerp(0.05f, 1f, (Time.time - this.spawnTime) / FADE_IN_DURATION);
		// Example: 6 units from the camera gives Lerp(defaultVolume, 0.05, 0.5); from 12 units on
		// it stays at 0.05, since Lerp clamps.
		float heightVolumeMultiplier = Mathf.Abs(this.transform.position.y - Camera.main.transform.position.y);
		this.leaves.GetComponent<AudioSource>().volume = fadeInVolumeMultiplier * Mathf.Lerp(this.defaultVolume, 0.05f, heightVolumeMultiplier / 12f);
	}

	public void FadeOut(float time) {
		this.isFadingOut = true;

		iTween.AudioTo(this.leaves.gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));
	}
}
