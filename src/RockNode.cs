/*
 * Registers a draggable rock in GameState's rock list on Start and removes it on destroy;
 * draggable rocks record their first nub's color.
 */
using UnityEngine;

[SelectionBaseAttribute]
public class RockNode : DragNode {
	public SpriteRenderer noiseSprite;
	public bool invisible;

	protected override void Start() {
		base.Start();
		if(isDraggable == true) {
			nubStartColor = nubs[0].color;
		}
		player = GameState.Instance.player;
		GameState.Instance.rockNodes.Add(this);
	}

	void OnDestroy() {
		Util.RemoveSwapLast(GameState.Instance.rockNodes, this);
	}
}
