/*
 * Runs a circular planting area for trees. It stays dimmed until some branch comes within reach,
 * then shows its colors and energy bar and plays a discovery camera sequence. Awake registers it
 * in GameState.treeNodes, sizes sprites and collider from radius, and plants the first seed at
 * once for the initial home. Update eases the shown energy toward the target every frame but tests
 * discovery only on the node's round-robin turn. The node also tracks its planted trees and seed
 * count, and can be infected, turning its ring red until a tree is planted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreeNode : DragNode {
	private const float INFECT_TIME = 2.0f;
	private const int MAX_TREES = 4;
	private const int MAX_ROUND_ROBIN_SIZE = 8;
	private const float ENERGY_GROWTH_RATE = 25.0f; //in juice per sec
	private const float ENERGY_DECAY_RATE = 25.0f; //in juice per sec

	[Range(0.25f, 4.0f)] public float radius = 1.0f;
	public SpriteRenderer circleSprite;
	public SpriteRenderer insideCircleSprite;
	public SpriteRenderer juiceBarSprite;
	public SpriteRenderer noiseSprite;
	public float maxEnergy = 100.0f;
	public int seeds = 1;
	public TreeParms treeParms;
	public float energy;
	public bool initialHome;
	public Color undiscoveredColor;
	public Color undiscoveredInsideColor;
	[Range(0, 360)] public float tutorialPlantAngle;
	private static int roundRobinSize;
	private List<Tree> myTrees;
	[HideInInspector] public bool infected;
	private Color defaultColor;
	private Color defaultInsideColor;
	private CircleCollider2D circleCol;
	[HideInInspector] public bool discovered;
	private float currEnergy;
	private float startEnergy;
	public int idOverride = -1;
	private int id;
	private int roundRobinID;
	private int branchesRoundRobinIndex;
	private float discoveryDistance;
	private float discoveryDistanceSquared;
	[HideInInspector] public bool plantedTree;

	void Awake() {
		startPos = transform.position;
		player = GameState.Instance.player;
		defaultColor = circleSprite.color;
		defaultInsideColor = insideCircleSprite.color;
		SetRadius();
		startEnergy = currEnergy = energy;
		SetEnergyBar();
		// The id is the node's registration index unless idOverride is set; the tenth node gets id
		// 9 and slot 9 % 8 = 1.
		id = GameState.Instance.treeNodes.Count;
		if(idOverride >= 0) {
			id = idOverride;
		}
		roundRobinID = id % MAX_ROUND_ROBIN_SIZE;
		GameState.Instance.treeNodes.Add(this);
		// The shared size grows with registered nodes up to 8; with three nodes, ids 0, 1 and 2
		// each get every third frame.
		roundRobinSize = Mathf.Min(GameState.Instance.treeNodes.Count, MAX_ROUND_ROBIN_SIZE);
		infected = false;
		myTrees = new List<Tree>(MAX_TREES);
		if(initialHome == true) {
			// The initial home spends a seed and spawns one offset by
			// Util.AngleToUnitVector(tutorialPlantAngle), and counts as discovered from the start.
			DecrementSeeds();
			Seed seed = GameState.Instance.player.seedPrefab.Spawn();
			seed.Setup(transform.position + Util.AngleToUnitVector(tutorialPlantAngle), null, this, true);
			discovered = true;
		}
		else {
			circleSprite.color = undiscoveredColor;
			insideCircleSprite.color = undiscoveredInsideColor;
			noiseSprite.enabled = false;
			juiceBarSprite.enabled = false;
		}
		// A branch must reach radius + 1 to discover the node; the squared value (4 for radius 1)
		// goes to PruneUtil.IsInside.
		discoveryDistance = radius + 1.0f;
		discoveryDistanceSquared = discoveryDistance * discoveryDistance;
	}

	public void Enable() {
		gameObject.SetActive(true);
	}

	public void Disable() {
		// Flags each tree and its roots not to reset before the node is deactivated.
		foreach(Tree tree in myTrees) {
			tree.dontResetOnEnable = true;
			tree.roots.dontResetOnEnable = true;
		}
		gameObject.SetActive(false);
	}

	public override void Reset () {
		transform.position = startPos;
	}
	
	public void AddTree(Tree tree) {
		myTrees.Add(tree);
		plantedTree = true;
		// Planting in an infected node cures it, fading the ring back to its default color over
		// half a second.
		if(infected == true) {
			StopColor();
			GameState.Instance.ColorTo(circleSprite.gameObject, defaultColor, 0.5f);
			infected = false;
		}
	}
	
	public List<Tree> GetTrees() {
		return myTrees;
	}
	
	public void RemoveTree(Tree tree) {
		Util.RemoveSwapLast(myTrees, tree);
	}
	
	public void DecayTrees(Tree exceptTree = null) {
		foreach(Tree tree in myTrees) {
			if(tree != null && tree != exceptTree) {
				tree.Decay(1.5f);
			}
		}
	}

	private void SetRadius() {
		Transform circleTransform = circleSprite.transform;
		// Sprite scale is radius / 5 (0.2 for radius 1), while the collider takes radius directly;
		// the inner circle is 90% of the ring.
		Vector3 scale = Vector3.one * radius / 5.0f;
		noiseSprite.transform.localScale = scale;
		circleTransform.localScale = scale;
		if(circleCol == null) {
			circleCol = GetComponent<CircleCollider2D>();
		}
		circleCol.radius = radius;
		insideCircleSprite.transform.localScale = circleSprite.transform.localScale * 0.9f;
	}

	public bool AvailableSeeds() {
		return seeds > 0;
	}
	
	public void IncrementSeeds() {
		seeds++;
	}
	
	public void DecrementSeeds() {
		seeds--;
	}

	public void ResetTreeNode() {
		// Stops discovery, highlight and infection coroutines before resetting.
		StopAllCoroutines();
		StartCoroutine(Reset_Internal());
	}
	private IEnumerator Reset_Internal() {
		ToggleDrag(isDraggable);
		circleSprite.color = defaultColor;
		yield break;
	}
	
	void OnDestroy() {
		Util.RemoveSwapLast(GameState.Instance.treeNodes, this);
	}

	public bool CanPlant(Vector2 pos) {
		if(discovered == false) {
			return false;
		}
		if(PruneUtil.IsInside(collider2D, pos, -1.0f) == false) {
			return false;
		}
		return true;
	}

	public bool IsFull() {
		// Compares the eased, displayed energy, not the target energy.
		return currEnergy >= maxEnergy;
	}
	
	public bool IsRoundRobinTurn() {
		return Time.frameCount % roundRobinSize == roundRobinID;
	}
	
	void Update() {
		UpdateEnergy();
		if(IsRoundRobinTurn() == false) {
			return;
		}
		UpdateDiscovery();
	}

	private void UpdateEnergy() {
		// Moves currEnergy toward energy at 25 per second: at 40 with target 50 and a 0.1 s frame
		// it becomes 42.5. Decreases never go below startEnergy.
		if(energy > currEnergy) {
			currEnergy = Mathf.Min(currEnergy + Time.deltaTime * ENERGY_GROWTH_RATE, energy);
		}
		else if(energy < currEnergy) {
			currEnergy = Mathf.Max(currEnergy - Time.deltaTime * ENERGY_DECAY_RATE, startEnergy);
		}
		SetEnergyBar();
	}

	private void SetEnergyBar() {
		// The bar is the inner circle's scale times the clamped fill fraction, times 1.01; at 50
		// of 100 it is about half the inner circle.
		juiceBarSprite.transform.localScale = insideCircleSprite.transform.localScale * Mathf.Clamp01(currEnergy / maxEnergy) * 1.01f;
		// The bar stays hidden until the node is discovered.
		insideCircleSprite.enabled = true;
		juiceBarSprite.enabled = discovered;
	}

	private void UpdateDiscovery() {
		if(discovered == true) {
			return;
		}
		for(int i = 0; i < GameState.Instance.trees.Count; i++) {
			Tree tree = GameState.Instance.trees[i];
			for(int j = 0; j < tree.GetTreeBranches().Length; j++) {
				TreeBranch branch = tree.GetTreeBranches()[j];
				if(branch == null) {
					break;
				}
				// Each turn checks only the branches whose round-robin turn matches the current
				// index, and the first one within discovery distance discovers the node.
				if(branch.IsRoundRobinTurn(branchesRoundRobinIndex) == false) {
					continue;
				}
				if(PruneUtil.IsInside(collider2D, branch, discoveryDistanceSquared, false) == false) {
					continue;
				}
				Discover();
				return;
			}
		}
		// The next turn tests the next subset of branches.
		branchesRoundRobinIndex++;
	}

	private void Discover() {
		discovered = true;
		circleSprite.color = defaultColor;
		insideCircleSprite.color = defaultInsideColor;
		noiseSprite.enabled = true;
		juiceBarSprite.enabled = true;
		StartCoroutine(Discover_Internal());
	}
	private IEnumerator Discover_Internal() {
		// Zooms toward the node and shows the planting tutorial, flashes the node after 2.5 s,
		// then starts a second zoom one second later.
		LevelState.Instance.camController.ZoomCameraTowardsOverTime(transform.position, 5.0f, 3.0f, false);
		GameGUI.Instance.TutorialPlant(5.0f, this);
		yield return new WaitForSeconds(2.5f);
		StartCoroutine(Highlight());
		yield return new WaitForSeconds(1.0f);
		LevelState.Instance.camController.ZoomCameraTowardsOverTime(transform.position, 6.5f, 3.0f, true);
	}

	public void AddEnergy(float amount) {
		energy += amount;
	}

	private IEnumerator Highlight(float delay = 0.0f) {
		if(delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}
		// Flashes both circles to dark gray over 0.25 s, then fades them back to their defaults
		// over 0.5 s.
		GameState.Instance.ColorTo(circleSprite.gameObject, new Color(0.3f, 0.3f, 0.3f), 0.25f);
		GameState.Instance.ColorTo(insideCircleSprite.gameObject, new Color(0.3f, 0.3f, 0.3f), 0.25f);
		yield return new WaitForSeconds(0.25f);
		GameState.Instance.ColorTo(circleSprite.gameObject, defaultColor, 0.5f);
		GameState.Instance.ColorTo(insideCircleSprite.gameObject, defaultInsideColor, 0.5f);
	}
	
	public IEnumerator Infect() {
		// Infection happens once until a planted tree clears it. Running color fades are stopped,
		// then the ring fades to dark red over INFECT_TIME, and the coroutine waits that long so a
		// caller yielding on it resumes once the fade ends.
		if(infected == true) {
			yield break;
		}
		infected = true;
		Color infectColor = new Color(0.66f, 0.0f, 0.0f);
		StopColor();
		GameState.Instance.ColorTo(circleSprite.gameObject, infectColor, INFECT_TIME);
		yield return new WaitForSeconds(INFECT_TIME);
	}
	
	private void StopColor() {
		GameState.Instance.StopColorLerp(circleSprite.gameObject);
		GameState.Instance.StopColorLerp(noiseSprite.gameObject);
	}
}
