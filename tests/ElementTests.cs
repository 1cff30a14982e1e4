/*
 * Plays level scenes under the test harness and checks that each level element acts on the trees
 * and the player as its test name says. A test starts a level with TestGame.StartLevel and usually
 * plants with TestGame.Plant. It then advances the game with the Shell's Wait, Frames and Drag, or
 * with TestGame.Until, which is asserted true, so its condition must hold within the given
 * seconds. Touches go straight in through EasyTouch.SetFinger and LiftFinger, at screen points
 * from Camera.main.WorldToScreenPoint. Most tests end by requiring TestGame.Errors() to be empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ElementTests
{
	/// <summary>
	/// Searches all TreeBranch objects again on every call, so a predicate polled by Until also
	/// sees branches grown since the last poll.
	/// </summary>
	static TreeBranch[] Branches()
	{
		return Object.FindObjectsOfType<TreeBranch>();
	}

	[Fact]
	public void BranchesBendAwayFromObstaclesAndBreakOnThoseThatBreak()
	{
		Shell shell = TestGame.StartLevel("Rocks01");
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 12f, () => Branches().Any(b => b.avoided)));
		Assert.True(TestGame.Until(shell, 12f, () => Branches().Any(b => b.hitObstacle)));
		// No cuts were made, so the bending and the breaking come from the obstacles alone.
		Assert.Equal(0, GameState.Instance.player.GetNumCuts());
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void NodesFollowTheFingerAndTheRockDropsIn()
	{
		Shell shell = TestGame.StartLevel("Attract00");
		Transform rock = GameObject.Find("RockNode").transform;
		Assert.True(rock.position.y > 2f);
		shell.Wait(7f);
		// Precision 1 rounds both values to one decimal place, so a height of 1.47 rounds to 1.5
		// and passes.
		Assert.Equal(1.5f, rock.position.y, 1);
		AttractNode attract = Object.FindObjectOfType<AttractNode>();
		Assert.False(attract.canDrag);
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 10f, () => attract.canDrag));
		shell.Drag(-1.5f, 0.5f, -2.5f, 1.5f, 0.5f);
		Assert.True(GameState.firstTimeDragged);
		// The drag ends at x = -2.5, and the node must land within 0.2 of it.
		Assert.InRange(attract.transform.position.x, -2.7f, -2.3f);
		Assert.Equal(0, GameState.Instance.player.numActiveDragging);
		// a second finger that touches and lifts elsewhere leaves the node to the first
		Vector3 node = attract.transform.position;
		// Finger 0 holds the node while finger 1 touches down at world (2, 0) and lifts. Moving
		// finger 0 one unit right must then carry the node 0.8 to 1.2 units, so the node stayed
		// with finger 0.
		EasyTouch.SetFinger(0, Camera.main.WorldToScreenPoint(node));
		shell.Frames(2);
		EasyTouch.SetFinger(1, Camera.main.WorldToScreenPoint(new Vector3(2f, 0f)));
		shell.Frames(2);
		EasyTouch.LiftFinger(1);
		shell.Frames(2);
		Assert.True(attract.isDragging);
		EasyTouch.SetFinger(0, Camera.main.WorldToScreenPoint(node + Vector3.right));
		shell.Frames(2);
		Assert.InRange(attract.transform.position.x, node.x + 0.8f, node.x + 1.2f);
		EasyTouch.LiftFinger(0);
		shell.Frames(1);
		Assert.Equal(0, GameState.Instance.player.numActiveDragging);
		Assert.Equal(0, GameState.Instance.player.GetNumCuts());
		Assert.True(TestGame.Until(shell, 10f, () => Branches().Any(b => b.attracted)));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ATreeNodeFollowsTheFingerAndADiscoveredOneTakesASeed()
	{
		Shell shell = TestGame.StartLevel("Attract21");
		TreeNode dragged = GameObject.Find("TreeNode").GetComponent<TreeNode>();
		TreeNode rooted = GameObject.Find("FixedTreeNode").GetComponent<TreeNode>();
		// Keeps the first nub's colour so the test can show that the drag leaves it unchanged.
		Color nub = dragged.nubs[0].color;
		// an undiscovered node hides its energy bar
		Assert.False(rooted.discovered);
		Assert.False(rooted.juiceBarSprite.enabled);
		shell.Drag(-1.5f, 0f, -2.5f, 0.5f, 0.5f);
		Assert.Equal(-2.5f, dragged.transform.position.x, 1);
		Assert.Equal(nub, dragged.nubs[0].color);
		shell.Drag(0f, 2.8f, 0f, 1.5f, 0.5f);
		Assert.True(TestGame.Until(shell, 12f, () => rooted.discovered));
		shell.Frames(1);
		Assert.True(rooted.juiceBarSprite.enabled);
		shell.Wait(7f);
		shell.Drag(1.5f, 0f, 1.5f, -1.5f, 0.5f);
		// Passes only if some tree in GameState is built on the rooted node and is planted.
		Assert.Contains(GameState.Instance.trees, t => t.GetTreeNode() == rooted && t.IsPlanted());
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void TheSawMovesCutsWhatReachesItAndSlowsAndTheSwitchOrADragPausesIt()
	{
		Shell shell = TestGame.StartLevel("Saw01");
		SawBlade saw = Object.FindObjectOfType<SawBlade>();
		float x = saw.transform.position.x;
		shell.Wait(0.5f);
		Assert.NotEqual(x, saw.transform.position.x);
		EasyTouch.SetFinger(0, Camera.main.WorldToScreenPoint(saw.transform.position));
		shell.Frames(2);
		// A finger held on the blade turns its collider off, and the collider is on again one
		// frame after the lift.
		Assert.False(saw.collider2D.enabled);
		EasyTouch.LiftFinger(0);
		shell.Frames(1);
		Assert.True(saw.collider2D.enabled);

		TestGame.Plant(shell);
		bool slowed = false;
		// Checks every frame, for up to 360 frames, whether any iTween on the blade runs at a rate
		// below 1.
		for (int i = 0; i < 360 && !slowed; i++)
		{
			shell.Frames(1);
			slowed = saw.GetComponents<iTween>().Any(t => t.rate < 1f);
		}
		Assert.True(slowed);
		Assert.True(TestGame.Until(shell, 1f, () => Branches().Any(b => b.falling)));
		Assert.Equal(0, GameState.Instance.player.GetNumCuts());
		// a branch in the switch pauses the blade; the replanted level's withered tree leaves it,
		// and the blade's pull, off screen, fades back to its start
		Assert.True(TestGame.Until(shell, 12f, () => !saw.collider2D.enabled));
		Camera.main.transform.position += new Vector3(20f, 0f, 0f);
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 5f, () => saw.collider2D.enabled));
		// a drag carries the blade with the finger, where it goes on moving; a replant brings it back
		shell.Wait(1f);
		Vector3 at = saw.transform.position;
		// Drags straight up from the blade to y = 4.5. Half a second later it must still be within
		// 0.2 of that height but have moved along x.
		shell.Drag(at.x, at.y, at.x, 4.5f, 0.5f);
		x = saw.transform.position.x;
		shell.Wait(0.5f);
		Assert.InRange(saw.transform.position.y, 4.3f, 4.7f);
		Assert.NotEqual(x, saw.transform.position.x);
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 3f, () => saw.transform.position.y == 1.5f));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void GrowthNodesBoostAndTheSecretNodesBlueFlowersFindTheSecret()
	{
		Shell shell = TestGame.StartLevel("Growth01");
		LevelState.Instance.goalFruitScore = 100;
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 10f, () => Branches().Any(b => b.boosted)));
		Assert.True(TestGame.Until(shell, 20f, () => GameState.Instance.fruit.Any(f => f.IsBonus())));
		Assert.True(TestGame.Until(shell, 20f, () => GameState.Instance.player.secretScore >= 3));
		shell.Wait(1f);
		Assert.True(GameState.Instance.HasFoundSecret(12));
		Assert.Contains(LevelState.Instance.starsScore.secretStars, s => s.secretRevealed);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void RedSpreadsFromTheBadNodeAndTheRedTreeAndACutBelowStopsIt()
	{
		Shell shell = TestGame.StartLevel("Red01");
		Tree red = GameState.Instance.trees.Single();
		Assert.True(red.parms.isRed);
		TestGame.Plant(shell);
		Tree mine = GameState.Instance.activeTree;
		// a branch the red reached whose parent is still healthy: a cut below the red
		System.Func<TreeBranch, bool> sickAndLong = b => b != null && b.infected && !b.fullyInfected && b.length > 0.2f
			&& b.parentBranch != null && !b.parentBranch.infected;
		Assert.True(TestGame.Until(shell, 15f, () => mine.GetTreeBranches().Any(sickAndLong)));
		Assert.True(Music.Instance.infectStinger.isPlayingInfectLoop);
		TreeBranch sick = mine.GetTreeBranches().First(sickAndLong);
		Vector3 at = sick.GetPos(0.3f), along = (sick.GetEndPos() - sick.GetPos(0f)).normalized;
		// across is the branch direction turned a quarter turn counterclockwise and scaled to 0.4.
		// For along = (1, 0) it is (0, 0.4), so the swipe runs 0.8 units square across the branch,
		// centred on at.
		Vector3 across = new Vector3(-along.y, along.x, 0f) * 0.4f;
		shell.Drag(at.x - across.x, at.y - across.y, at.x + across.x, at.y + across.y, 0.1f);
		Assert.False(sick.infected);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ShadowsSlowSmogShrivelsAndTheGodRayGivesBonusFlowers()
	{
		Shell shell = TestGame.StartLevel("Light01");
		LevelState.Instance.goalFruitScore = 100;
		TestGame.Plant(shell);
		// Requires a branch that is in shadow but not in smog and grows at a rate below 1, so the
		// slowdown comes from the shadow alone.
		Assert.True(TestGame.Until(shell, 10f, () => Branches().Any(b => b.IsInShadow() && !b.IsInSmog() && b.rate < 1f)));
		// the shadow moves on, and a branch it leaves grows at its full rate again
		TreeBranch shaded = Branches().First(b => b.IsInShadow() && !b.IsInSmog() && b.rate < 1f);
		// Moves the first shadow that is not a Smog 1.5 units right. The branch found above must
		// then leave it and grow at a rate of exactly 1 again.
		Object.FindObjectsOfType<Shadow>().First(s => !(s is Smog)).pivot.position += Vector3.right * 1.5f;
		Assert.True(TestGame.Until(shell, 5f, () => !shaded.IsInShadow() && shaded.rate == 1f));
		Assert.True(TestGame.Until(shell, 10f, () => Branches().Any(b => b.IsInSmog())));
		GodRay ray = Object.FindObjectOfType<GodRay>();
		Assert.True(TestGame.Until(shell, 20f, () => ray.collider2D.enabled));
		// a tree grown with the ray on gets bonus flowers where it reaches into it
		TestGame.Plant(shell);
		// Waits until the replant has cleared every bonus fruit, so the following wait can only be
		// met by bonus fruit from the new tree.
		Assert.True(TestGame.Until(shell, 10f, () => !GameState.Instance.fruit.Any(f => f.IsBonus())));
		Assert.True(TestGame.Until(shell, 20f, () => GameState.Instance.fruit.Any(f => f.IsBonus())));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void WindGustsSwayBranchesAndGrassAndFlowVolumesSteer()
	{
		Shell shell = TestGame.StartLevel("Wind01");
		Assert.True(LevelState.Instance.IsWindVolumes());
		GrassSegment blade = Object.FindObjectOfType<GrassSegment>();
		float grassAngle = blade.transform.parent.eulerAngles.z;
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 10f, () => Branches().Any(b => b.windVolume != null)));
		Assert.True(TestGame.Until(shell, 10f, () => Branches().Any(b => b.flowVolume != null)));
		Assert.NotEqual(grassAngle, blade.transform.parent.eulerAngles.z);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void ABranchInATriggerOpensTheGateThatOtherwiseStopsBranchesAndTripsTheWire()
	{
		Shell shell = TestGame.StartLevel("Gates01");
		// With the trigger disabled a branch must hit an obstacle. The level is then started again
		// with the trigger working.
		GameObject.Find("Trigger").GetComponent<Trigger>().enabled = false;
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 12f, () => Branches().Any(b => b.hitObstacle)));

		shell = TestGame.StartLevel("Gates01");
		Gate gate = Object.FindObjectOfType<Gate>();
		Tripwire wire = Object.FindObjectOfType<Tripwire>();
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 8f, () => gate.isOpen));
		shell.Wait(1.5f);
		// Measured in the parent's space, the gate's pivot must have slid more than 2 units left.
		Assert.True(gate.pivot.localPosition.x < -2f);
		Assert.True(TestGame.Until(shell, 10f, () => wire.wireSprite.color == wire.onColor));
		shell.Wait(5f);
		Assert.DoesNotContain(Branches(), b => b.hitObstacle);
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void PollenWakesADormantZoneThatGrowsItsOwnTree()
	{
		Shell shell = TestGame.StartLevel("Zones01");
		LevelState.Instance.goalFruitScore = 100;
		Zone dormant = GameObject.Find("DormantZone").GetComponent<Zone>();
		CameraFocusPoint focus = GameObject.Find("WakeFocus").GetComponent<CameraFocusPoint>();
		Assert.True(dormant.isDormant);
		Assert.False(focus.isActive);
		TestGame.Plant(shell);
		Assert.True(TestGame.Until(shell, 15f, () => Object.FindObjectsOfType<PollenEffect>().Length > 0));
		Assert.True(TestGame.Until(shell, 15f, () => !dormant.isDormant));
		// The woken zone's tree appears as the second entry in GameState's trees.
		Assert.True(TestGame.Until(shell, 10f, () => GameState.Instance.trees.Count == 2));
		Assert.True(dormant.mySeed.myTree.IsPlanted());
		Assert.True(focus.isActive);
		Assert.True(TestGame.Until(shell, 3f, () => focus.focusRatio > 0.5f));
		Assert.Equal("", TestGame.Errors());
	}

	[Fact]
	public void AMoveablePlaysItsTweenSlowsAndRewindsOnARestart()
	{
		Shell shell = TestGame.StartLevel("Gates01");
		Moveable mover = GameObject.Find("Mover").GetComponent<Moveable>();
		Vector3 start = new Vector3(-2.5f, 0.5f, 0f);
		shell.Wait(0.5f);
		Assert.True(mover.transform.position.x > start.x + 0.2f);
		mover.Slow(0.1f);
		Assert.NotEmpty(mover.GetComponents<iTween>());
		Assert.All(mover.GetComponents<iTween>(), t => Assert.Equal(0.1f, t.rate));
		TestGame.Plant(shell);
		// After two replants and 0.95 seconds the mover is back at x = -2.5, to one decimal place.
		TestGame.Plant(shell);
		shell.Wait(0.95f);
		Assert.Equal(start.x, mover.transform.position.x, 1);
		Assert.Equal("", TestGame.Errors());
	}
}
