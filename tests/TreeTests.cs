/*
 * Tests of the tree, played on Level51 and Zones01 through a Shell. They cover planting and
 * cancelling a seed, growth, cuts and regrowth, meshes that must survive when another tree is
 * destroyed, the smart camera, and branches of two trees breaking each other. Live counts the
 * branches that are not null and not pruned off, so a cut can be measured by how far that count
 * drops.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TreeTests
{
	static int Live(Tree tree)
	{
		return tree.GetTreeBranches().Count(b => b != null && !b.prunedOff);
	}

	[Fact]
	public void ASeedDraggedThroughTheSurfacePlantsAndBelowItCancels()
	{
		Shell shell = TestGame.StartLevel("Level51");
		// The drag stays below the ground surface, from y -3 to -3.2, so no seed is planted.
		shell.Drag(0f, -3f, 0.3f, -3.2f, 0.3f);
		shell.Wait(1f);
		Assert.Empty(GameState.Instance.trees);
		Assert.False(GameState.Instance.player.plantedTree);

		// Planting at x = 1 puts the tree within 0.2 of that x and between y -2.7 and -2.4.
		Tree tree = TestGame.Plant(shell, 1f);
		Assert.True(tree.IsPlanted());
		Assert.True(GameState.Instance.player.plantedTree);
		Assert.Equal(1, LevelState.Instance.numPlantsThisLevel);
		Assert.InRange(tree.transform.position.x, 0.8f, 1.2f);
		Assert.InRange(tree.transform.position.y, -2.7f, -2.4f);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ThePlantedTreeLengthensThickensAndBranches()
	{
		Shell shell = TestGame.StartLevel("Level51");
		Tree tree = TestGame.Plant(shell);
		shell.Wait(1f);
		float trunkLength = tree.trunkBranch.length, trunkWidth = tree.trunkBranch.width;
		Assert.True(trunkLength > 0f);
		shell.Wait(6f);
		Assert.True(tree.trunkBranch.length > trunkLength);
		Assert.True(tree.trunkBranch.width > trunkWidth);
		Assert.True(Live(tree) > 15);
		Assert.True(tree.GetTreeBranches().Max(b => b.depth) >= 4);
		Assert.True(tree.GetFullBounds().size.y > 3f);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ASwipeCutsTheBranchesItCrossesAndTheEnergyRegrowsTheRest()
	{
		Shell shell = TestGame.StartLevel("Level51");
		Tree tree = TestGame.Plant(shell);
		shell.Wait(7f);
		int before = Live(tree);
		// Each branch's length before the cut is recorded, so that branches shortened by the cut
		// can be found afterwards.
		Dictionary<TreeBranch, float> lengths = tree.GetTreeBranches().Where(b => b != null).ToDictionary(b => b, b => b.length);
		// A horizontal 8-unit swipe 0.3 above the trunk's end cuts across the whole tree.
		float y = tree.trunkBranch.GetEndPos().y + 0.3f;
		shell.Drag(-4f, y, 4f, y, 0.3f);
		shell.Wait(0.2f);
		Assert.True(Live(tree) < before);
		// a stump keeps its height up to the slanted cut
		TreeBranch[] stumps = lengths.Keys.Where(b => !b.recycled && !b.falling && b.length < lengths[b] - 0.05f).ToArray();
		Assert.NotEmpty(stumps);
		// Each stump's mesh must still reach above 0.95 in local y.
		Assert.All(stumps, b => Assert.True(b.GetComponent<MeshFilter>().sharedMesh.vertices.Max(p => p.y) > 0.95f));
		Assert.Equal(1, GameState.Instance.player.GetNumCuts());
		Assert.True(tree.GetEnergy() > 0f);
		// A falling piece without a parent branch is the part cut off at the top.
		TreeBranch falling = Object.FindObjectsOfType<TreeBranch>().First(b => b.falling && b.parentBranch == null);
		// the piece goes back to the pool when its fall ends, and the pool may soon hand it out again
		for (int frame = 0; frame < 150 && !falling.recycled; frame++) shell.Frames(1);
		Assert.True(falling.recycled);
		shell.Wait(0.5f);
		// Half a second later the remaining energy has grown at least one live branch beyond the
		// trunk.
		Assert.Contains(tree.GetTreeBranches(), b => b != null && b.depth > 0 && !b.prunedOff);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ATreeThatGoesLeavesTheOtherTreesBranchMeshes()
	{
		Shell shell = TestGame.StartLevel("Level51");
		Tree tree = TestGame.Plant(shell);
		shell.Wait(3f);
		Tree other = null;
		// A second tree is built and then destroyed. The first tree's branch meshes must still
		// exist two frames later.
		UnityEngine.StandIn.Runtime.BuildScene(() =>
		{
			other = Build.Obj("OtherTree").AddComponent<Tree>();
			other.parms = Scenes.P.treeParms;
		});
		Object.Destroy(other.gameObject);
		shell.Frames(2);
		Assert.All(tree.GetTreeBranches(), b => Assert.True(b.GetComponent<MeshFilter>().sharedMesh != null));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void TheSmartCameraFramesTheTreeAndTheFingersTakeItOver()
	{
		Shell shell = TestGame.StartLevel("Level51");
		LevelState.Instance.goalFruitScore = 100;
		Vector3 start = Camera.main.transform.position;
		// Dragging the finger left by 2 moves the camera right by more than 0.3.
		shell.Drag(0f, 0f, -2f, 0f, 0.3f);
		Assert.True(Camera.main.transform.position.x > start.x + 0.3f);
		shell.Wait(6f);

		Tree tree = TestGame.Plant(shell);
		shell.Wait(6f);
		// The view box is built from the camera's extents, and the test point uses the view's own
		// z, so only x and y decide whether the tree's top-right corner is in view.
		Bounds view = new Bounds(Camera.main.transform.position, 2f * Util.Extents(Camera.main));
		Assert.True(view.Contains(new Vector3(tree.GetFullBounds().max.x, tree.GetFullBounds().max.y, view.center.z)));

		float size = Camera.main.orthographicSize;
		shell.Pinch(0f, 0f, 3f);
		Assert.True(Camera.main.orthographicSize < size);
		shell.Pinch(0f, 0f, 5f);
		// Zooming in further is clamped at MIN_SIZE.
		Assert.Equal(CameraController.MIN_SIZE, Camera.main.orthographicSize);
		shell.Wait(6f);
		// Six seconds after the pinch, the smart camera has zoomed back out more than 0.5 above
		// MIN_SIZE.
		Assert.True(Camera.main.orthographicSize > CameraController.MIN_SIZE + 0.5f);
		Assert.Equal("", TestGame.Errors());
	}
}

public class TreeAgainstTreeTests
{
	[Fact]
	public void AThickerBranchBreaksAThinnerOneOfAnotherTreeAndAWhiteTreeFadesWhenCut()
	{
		Shell shell = TestGame.StartLevel("Zones01");
		LevelState.Instance.goalFruitScore = 100;
		// Trees planted at x 1.5 and 4.2 grow into each other. After 12 seconds some branch is
		// falling even though the player has made no cuts.
		Tree left = TestGame.Plant(shell, 1.5f);
		Tree right = TestGame.Plant(shell, 4.2f);
		Assert.NotSame(left, right);
		shell.Wait(12f);
		Assert.Equal(0, GameState.Instance.player.GetNumCuts());
		Assert.Contains(Object.FindObjectsOfType<TreeBranch>(), b => b.falling);

		// The tree planted at x = -6 becomes the level's white tree.
		Tree ghost = TestGame.Plant(shell, -6f);
		Assert.Same(ghost, GameState.Instance.whiteTree);
		shell.Wait(6f);
		float y = ghost.trunkBranch.GetMidPos().y;
		// A swipe across the middle of the white tree's trunk sets it decaying.
		shell.Drag(-8f, y, -4f, y, 0.3f);
		Assert.True(ghost.isDecaying);
		Assert.Equal("", TestGame.Errors());
	}
}
