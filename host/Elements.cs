/*
 * Builds the extra objects that individual levels show. Each level builder receives the LevelScene
 * that Scenes.BuildLevel has already filled with the zone, LevelState and GUI. It sets tutorial
 * flags or moves those shared objects, then adds its own pieces. Register maps scene names to
 * these builders in Scenes.Elements, and BuildLevel calls the matching one last, after every
 * shared object exists. Small factories such as Piece, Node, Obstacle, Box, Growth and Moving
 * assemble the recurring piece types, and Signal wires triggers and zone events to methods named
 * on target objects.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// What each level shows beside the ground zone: its tutorials, story scripts and elements, wired
/// as the level's scene would hold them.
/// </summary>
public static class Elements
{
	/// <summary>
	/// Reads Scenes.P on every use instead of storing it, so it does not matter whether the prefabs
	/// exist when Register runs; they must exist by the time a level is built.
	/// </summary>
	static Prefabs P { get { return Scenes.P; } }

	public static void Register()
	{
		// Keys must equal names in Scenes.Levels, since BuildLevel looks the builder up by scene
		// name. Scenes with no entry, such as the cutscenes, get only the shared pieces. The
		// indexer overwrites, so a second Register call replaces entries without throwing.
		Scenes.Elements["Intro"] = Intro;
		Scenes.Elements["Rocks01"] = Rocks01;
		Scenes.Elements["Light01"] = Light01;
		Scenes.Elements["Attract00"] = Attract00;
		Scenes.Elements["Attract21"] = Attract21;
		Scenes.Elements["Saw01"] = Saw01;
		Scenes.Elements["Red01"] = Red01;
		Scenes.Elements["Wind01"] = Wind01;
		Scenes.Elements["Gates01"] = Gates01;
		Scenes.Elements["Growth01"] = Growth01;
		Scenes.Elements["Zones01"] = Zones01;
		Scenes.Elements["Level51"] = Level51;
	}

	//--------------------
	// Pieces
	//--------------------
	static SpriteRenderer Piece(string name, float x, float y, float sx, float sy, Color color, Transform parent = null)
	{
		return Build.Sprite(name, parent, x, y, sx, sy, color);
	}

	/// <summary>A round node: sprite, circle collider, sound, the script; a draggable one also
	/// gets a Draggable and a nub that shows it can be dragged.</summary>
	static T Node<T>(string name, float x, float y, float size, bool draggable, Color color) where T : DragNode
	{
		// Every node, draggable or not, gets the same collider, two-second sound and nub; only the
		// Draggable component depends on the flag.
		SpriteRenderer sprite = Piece(name, x, y, size, size, color);
		GameObject go = sprite.gameObject;
		go.AddComponent<CircleCollider2D>();
		go.AddComponent<AudioSource>().clip = Build.Clip(name + "Sound", 2f);
		T node = go.AddComponent<T>();
		node.isDraggable = draggable;
		// The nub's position and scale are local to the node, so they shrink with it: for size 0.3
		// the nub sits 0.18 world units to the right and is 0.06 units across.
		node.nubs = new[] { Piece("Nub", 0.6f, 0f, 0.2f, 0.2f, Color.white, go.transform) };
		node.nubDragColor = Color.yellow;
		// The Draggable holds a reference back to the node script it was added for.
		if (draggable) go.AddComponent<Draggable>().nodeScript = node;
		return node;
	}

	static Obstacle Obstacle(string name, SHAPE shape, float x, float y, float sx, float sy, Transform parent = null)
	{
		GameObject go = Piece(name, x, y, sx, sy, new Color(0.4f, 0.4f, 0.4f), parent).gameObject;
		// The collider follows the shape: CIRCLE gets a circle, RECT gets a box, and every other
		// value, such as LINE, gets an edge collider.
		if (shape == SHAPE.CIRCLE) go.AddComponent<CircleCollider2D>();
		else if (shape == SHAPE.RECT) go.AddComponent<BoxCollider2D>();
		else go.AddComponent<EdgeCollider2D>();
		Obstacle o = go.AddComponent<Obstacle>();
		o.type = shape;
		return o;
	}

	static ParticleSystem Effect(string name, Transform parent)
	{
		ParticleSystem ps = Build.Particles(name, parent);
		// Overrides the one-shot setting from Build.Particles so these effects keep running while
		// they are active.
		ps.loop = true;
		return ps;
	}

	static T Box<T>(string name, float x, float y, float sx, float sy, Color color) where T : Component
	{
		GameObject go = Piece(name, x, y, sx, sy, color).gameObject;
		// The collider and an AudioSource with no clip are already on the object when T is added.
		go.AddComponent<BoxCollider2D>();
		go.AddComponent<AudioSource>();
		return go.AddComponent<T>();
	}

	static GrowthNode Growth(string name, float x, float y, bool secret)
	{
		// Secret nodes are tinted blue and ordinary ones gold. The inner and glow sprites are
		// children, scaled relative to the node's 0.3 size.
		GameObject go = Piece(name, x, y, 0.3f, 0.3f, secret ? new Color(0.4f, 0.6f, 1f) : new Color(0.9f, 0.8f, 0.3f)).gameObject;
		go.AddComponent<CircleCollider2D>();
		go.AddComponent<AudioSource>().clip = Build.Clip("growthTouch");
		GrowthNode node = go.AddComponent<GrowthNode>();
		node.energyReleaseCurve = Build.Const(1f);
		node.innerSprite = Piece("Inner", 0f, 0f, 0.5f, 0.5f, Color.white, go.transform);
		node.glowSprite = Piece("Glow", 0f, 0f, 1.5f, 1.5f, new Color(1f, 1f, 1f, 0.3f), go.transform);
		node.secret = secret;
		node.secretEffect = Effect("SecretEffect", go.transform);
		node.secretFoundEffect = Effect("SecretFoundEffect", go.transform);
		// Only the found effect starts inactive; the secret effect and the found death effect are
		// left active.
		node.secretFoundEffect.gameObject.SetActive(false);
		node.secretFoundDeathEffect = Effect("SecretFoundDeathEffect", go.transform);
		return node;
	}

	/// <summary>A moving piece: a Moveable driven by an iTweenEvent, rewound on a restart.</summary>
	static Moveable Mover(string name, float x, float y, float dx)
	{
		return Moving(Piece(name, x, y, 0.5f, 0.5f, new Color(0.5f, 0.4f, 0.3f)).gameObject, dx);
	}

	/// <summary>Makes an object move to and fro by dx as a Moveable.</summary>
	static Moveable Moving(GameObject go, float dx)
	{
		Moveable m = go.AddComponent<Moveable>();
		m.rewind = true;
		m.slowColor = Color.gray;
		iTweenEvent move = go.AddComponent<iTweenEvent>();
		move.type = "MoveBy";
		// The tween moves the object dx along x over 3 seconds and back at constant speed, so
		// Moving(saw, 1) sweeps a one-unit span to and fro.
		move.values = new Hashtable { { "x", dx }, { "time", 3f }, { "looptype", "pingPong" }, { "easetype", "linear" } };
		return m;
	}

	//--------------------
	// Levels
	//--------------------
	static void Rocks01(LevelScene s)
	{
		s.levelState.isTutorialPrune = true;
		// The rock, slab and wire cover the three obstacle shapes. The slab is the one that sets
		// breakOnContact to false.
		Obstacle("Rock", SHAPE.CIRCLE, 0.4f, 0.6f, 0.8f, 0.8f);
		Obstacle("Slab", SHAPE.RECT, -2f, 0f, 1f, 2f).breakOnContact = false;
		Obstacle("Wire", SHAPE.LINE, 2f, 1f, 2f, 1f);
	}

	static void Light01(LevelScene s)
	{
		s.levelState.allowTutorialZoom = true;
		Build.Obj("Sun", null, -6f, 8f).AddComponent<Sun>();
		Shadow shadow = Box<Shadow>("Shadow", 1.5f, 0f, 1.5f, 3f, new Color(0f, 0f, 0f, 0.3f));
		// The pivot sits at (1.5, 1.5), the top edge of the shadow box, which is centred at y 0
		// and is 3 units tall.
		shadow.pivot = Build.Obj("ShadowPivot", null, 1.5f, 1.5f).transform;
		Box<Smog>("Smog", -2f, 1.5f, 1.5f, 1.5f, new Color(0.3f, 0.3f, 0.2f, 0.3f));
		GodRay ray = Box<GodRay>("GodRay", 0f, 2f, 1.5f, 4f, new Color(1f, 1f, 0.8f, 0.2f));
		ray.innerSprite = Piece("Inner", 0f, 0f, 0.5f, 1f, new Color(1f, 1f, 0.8f, 0.3f), ray.transform);
		ray.fx = Effect("Motes", ray.transform);
		ray.intro = true;
		ray.introDelay = 0f;
		GodrayIntro intro = Build.Obj("GodrayIntro").AddComponent<GodrayIntro>();
		intro.godRay = ray;
		intro.focusPoint = Build.Obj("GodrayFocus", null, 0f, 2f).AddComponent<CameraFocusPoint>();
		// The focus point starts inactive; the intro holds both it and the ray.
		intro.focusPoint.gameObject.SetActive(false);
		// This single secret node is the one CreateGameState counts for Light01 in
		// levelIndexToSecretNodes.
		Growth("SecretNode", -0.5f, 2.5f, true);
	}

	/// <summary>An attract node with its radius, glow and aura sprites.</summary>
	static AttractNode Attract(string name, float x, float y, float size, bool draggable)
	{
		AttractNode attract = Node<AttractNode>(name, x, y, size, draggable, new Color(0.3f, 0.8f, 0.3f));
		// The radius, glow and aura sprites are children with local scales of 1, 1.5 and 2, so
		// their world sizes are those numbers times the node's size.
		attract.radiusSprite = Piece("Radius", 0f, 0f, 1f, 1f, new Color(1f, 1f, 1f, 0.1f), attract.transform);
		attract.glowSprite = Piece("Glow", 0f, 0f, 1.5f, 1.5f, new Color(1f, 1f, 1f, 0.3f), attract.transform);
		attract.auraSprite = Piece("Aura", 0f, 0f, 2f, 2f, new Color(1f, 1f, 1f, 0.1f), attract.transform);
		return attract;
	}

	static void Attract00(LevelScene s)
	{
		// Alpha 0 leaves the tap icon invisible at the start.
		Build.Sprite("TapIcon", null, -1.5f, -1f, 0.3f, 0.3f, new Color(1f, 1f, 1f, 0f));
		AttractNode attract = Attract("AttractNode", -1.5f, 0.5f, 0.3f, true);
		attract.radius = 3f;
		RockNode rock = Node<RockNode>("RockNode", 0f, 7.5f, 0.8f, true, new Color(0.4f, 0.4f, 0.4f));
		// Reparenting with worldPositionStays false keeps the local (0, 7.5), so under RockDrop at
		// (1.5, -6) the rock ends up at world (1.5, 1.5).
		rock.transform.SetParent(Build.Obj("RockDrop", null, 1.5f, -6f).transform, false);
		rock.noiseSprite = Piece("Noise", 0f, 0f, 1f, 1f, Color.white, rock.transform);
		// Added directly rather than through the Obstacle helper, so the node's existing
		// CircleCollider2D serves the obstacle, matching the CIRCLE type.
		rock.gameObject.AddComponent<Obstacle>().type = SHAPE.CIRCLE;
		rock.gameObject.AddComponent<RockNodeEntrance>().shadow = Piece("RockShadow", 0f, -1f, 1f, 0.3f, new Color(0f, 0f, 0f, 0.4f), rock.transform);
	}

	static void Attract21(LevelScene s)
	{
		s.levelState.isTutorialPlant = true;
		// Lifting the zone to y 3 and turning it 180 degrees makes its surface face down like a
		// ceiling, and isGround is cleared to match.
		s.zone.transform.position = new Vector3(0f, 3f, 0f);
		s.zone.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
		s.zone.isGround = false;
		// Both tree nodes use the shared treeParms; only the left one can be dragged.
		RootedNode("TreeNode", -1.5f, 0f, P.treeParms, true);
		RootedNode("FixedTreeNode", 1.5f, 0f, P.treeParms, false);
		// the camera comes down from above the ceiling, frames it, and pulls back out on a win
		Build.Obj("CameraStart", null, 0f, 5f).AddComponent<CameraStart>().transform.localScale = Vector3.one * 2.7f;
		Build.Obj("CameraOrigin", null, 0f, 1f).AddComponent<CameraOriginOverride>();
		Build.Obj("CameraEnd", null, 0f, 4f).AddComponent<CameraEnd>().transform.localScale = Vector3.one * 5.4f;
	}

	/// <summary>A tree node: a circle of soil a tree can grow from, found when a branch reaches it.</summary>
	static TreeNode RootedNode(string name, float x, float y, TreeParms parms, bool draggable)
	{
		// Unlike other nodes, this one is 1 unit across and gets a Rigidbody2D.
		TreeNode node = Node<TreeNode>(name, x, y, 1f, draggable, new Color(0.6f, 0.5f, 0.3f));
		node.gameObject.AddComponent<Rigidbody2D>();
		node.radius = 0.8f;
		// circleSprite reuses the node's own renderer rather than a child.
		node.circleSprite = node.GetComponent<SpriteRenderer>();
		node.insideCircleSprite = Piece("Inside", 0f, 0f, 0.9f, 0.9f, new Color(0.5f, 0.4f, 0.2f), node.transform);
		node.juiceBarSprite = Piece("Juice", 0f, 0f, 0.5f, 0.5f, Color.yellow, node.transform);
		node.noiseSprite = Piece("NodeNoise", 0f, 0f, 1f, 1f, Color.white, node.transform);
		node.treeParms = parms;
		node.undiscoveredColor = node.undiscoveredInsideColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);
		return node;
	}

	static void Saw01(LevelScene s)
	{
		SawBlade saw = Node<SawBlade>("SawBlade", 0.5f, 1.5f, 0.6f, true, new Color(0.7f, 0.7f, 0.7f));
		saw.blade = Piece("Blade", 0f, 0f, 1f, 1f, new Color(0.8f, 0.8f, 0.8f), saw.transform);
		// The Rotator is on the blade child, so only the blade spins, about the z axis once every
		// 0.5 seconds, while the whole saw moves to and fro.
		saw.rotator = saw.blade.gameObject.AddComponent<Rotator>();
		saw.rotator.axis = Vector3.forward;
		saw.rotator.revolutionTime = 0.5f;
		saw.cutClips = Build.Clips("sawCut", 2);
		saw.pullEffect = Effect("Pull", saw.transform);
		Moving(saw.gameObject, 1f);
		AttractNode pull = Attract("SawPull", 0f, 0f, 1f, false);
		// The pull node is built at the origin and then parented with worldPositionStays false, so
		// it sits at the saw's centre with local scale 1 under the saw's 0.6.
		pull.transform.SetParent(saw.transform, false);
		pull.isSawBlade = pull.dontScale = true;
		pull.highlight = false;
		pull.radius = 2f;
		saw.attractScript = pull;
		// Entering the switch sends Pause to the saw object and leaving it sends Unpause, methods
		// that the Signal names by string.
		Trigger sawSwitch = Box<Trigger>("SawSwitch", -2.5f, 1f, 1f, 1f, new Color(1f, 0.5f, 0f, 0.2f));
		sawSwitch.onTriggerEnter = Signal(saw.gameObject, "Pause");
		sawSwitch.onTriggerExit = Signal(saw.gameObject, "Unpause");
	}

	static void Red01(LevelScene s)
	{
		BadNode bad = Box<BadNode>("BadNode", 1.2f, 0.5f, 0.6f, 0.6f, new Color(0.8f, 0f, 0f));
		bad.spriteOverride = Piece("Red", 0f, 0f, 1f, 1f, new Color(0.8f, 0f, 0f), bad.transform);
		// Parms returns a new TreeParms, so the red, fruitless settings below stay on this level's
		// copy and leave P.treeParms unchanged.
		TreeParms red = P.Parms("Red");
		red.isRed = true;
		red.hasFruit = false;
		TreeNode redHome = RootedNode("RedNode", -3.8f, -1.5f, red, false);
		redHome.initialHome = true;
		redHome.tutorialPlantAngle = -30f;
	}

	static void Wind01(LevelScene s)
	{
		// Wind is set on LevelState as 40 along x. The level-wide leaves effect starts inactive
		// and carries a ten-second clip.
		s.levelState.wind = new Vector2(40f, 0f);
		s.levelState.leaves = Effect("Leaves", null);
		s.levelState.leaves.gameObject.AddComponent<AudioSource>().clip = Build.Clip("leaves", 10f);
		s.levelState.leaves.gameObject.SetActive(false);
		WindVolume volume = Box<WindVolume>("WindVolume", 2f, 0.5f, 2f, 3f, new Color(1f, 1f, 1f, 0.05f));
		volume.leaves = Effect("VolumeLeaves", volume.transform);
		volume.leaves.gameObject.AddComponent<AudioSource>();
		// The flow volume's angle is 60. The wind volume above keeps its own leaves effect with an
		// AudioSource that has no clip.
		Box<FlowVolume>("FlowVolume", -2f, 1.5f, 1.5f, 2f, new Color(1f, 1f, 1f, 0.05f)).angle = 60f;
		// A fresh GrassParms asset used only by this level: three segments from the shared grass
		// segment prefab, starting at scale 0.3.
		GrassParms grass = ScriptableObject.CreateInstance<GrassParms>();
		grass.numSegments = 3;
		grass.segmentPrefab = P.grassSegment;
		grass.startScale = 0.3f;
		Grass tuft = Build.Obj("Grass", null, -1f, -2.5f).AddComponent<Grass>();
		tuft.parms = grass;
		tuft.single = true;
	}

	static void Gates01(LevelScene s)
	{
		GameObject gateGo = Build.Obj("Gate", null, 0f, 1.5f);
		gateGo.AddComponent<AudioSource>().clip = Build.Clip("gate", 3f);
		Gate gate = gateGo.AddComponent<Gate>();
		gate.pivot = Build.Obj("GatePivot", gateGo.transform).transform;
		// The bar is a child of the pivot, so moving the pivot carries the 6-unit bar with it;
		// isDynamic is set on this obstacle.
		Obstacle bar = Obstacle("GateBar", SHAPE.RECT, 0f, 0f, 6f, 0.3f, gate.pivot);
		bar.isDynamic = true;
		gate.longPiece = bar.transform;
		gate.moveType = MOVE_TYPE.SLIDE_LEFT;
		gate.openTime = gate.closeTime = 1f;
		Trigger trigger = Box<Trigger>("Trigger", 0f, 0f, 2f, 0.5f, new Color(0f, 1f, 0f, 0.1f));
		// Entering the trigger sends Open to the gate's object.
		trigger.onTriggerEnter = Signal(gateGo, "Open");
		Tripwire wire = Build.Obj("Tripwire", null, 1.5f, 2.5f).AddComponent<Tripwire>();
		wire.gameObject.AddComponent<AudioSource>();
		wire.wireSprite = Piece("Wire", 0f, 0f, 2f, 0.05f, Color.white, wire.transform);
		wire.onColor = Color.green;
		wire.offColor = Color.red;
		GameObject line = Build.Obj("LineTrigger", null, 0f, 1.2f);
		// The edge runs from -2 to 2 along local x on an object at x 0, y 1.2, so it spans world x
		// -2 to 2; touching it sends On to the tripwire.
		line.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-2f, 0f), new Vector2(2f, 0f) };
		line.AddComponent<Trigger>().onTriggerEnter = Signal(wire.gameObject, "On");
		// The mover starts at x -2.5 and ping-pongs one unit to the right.
		Mover("Mover", -2.5f, 0.5f, 1f);
	}

	static void Growth01(LevelScene s)
	{
		// localScale is replaced, not multiplied, so the nodes end up 0.8 and 0.6 units across
		// instead of Growth's 0.3, with z scale changed to match. The secret one is what
		// CreateGameState counts for Growth01.
		Growth("GrowthNode", 0f, -1.3f, false).transform.localScale = Vector3.one * 0.8f;
		Growth("SecretNode", -0.8f, 0.3f, true).transform.localScale = Vector3.one * 0.6f;
	}

	static void Zones01(LevelScene s)
	{
		// The zone is built with ground false and a width of 1.2. Its dormant seed, which
		// BuildZone leaves inactive, is switched on below.
		Zone dormant = Scenes.BuildZone("DormantZone", 2f, 0.2f, 1.2f, false);
		dormant.isDormant = true;
		dormant.autoGrow = true;
		dormant.isCheckpoint = true;
		dormant.seed.gameObject.SetActive(true);
		CameraFocusPoint focus = Build.Obj("WakeFocus", null, 2f, 1f).AddComponent<CameraFocusPoint>();
		focus.isActive = false;
		// Waking the zone sends TurnOn to the focus point, which starts inactive.
		dormant.onWakeUp = new[] { Signal(focus.gameObject, "TurnOn") };
		// a neighbour to grow against, and a white tree's zone
		Scenes.BuildZone("RightZone", 4.5f, -3f, 2f);
		TreeParms white = P.Parms("White");
		white.isWhite = true;
		// The white settings come from a new Parms copy, so the override applies only to this
		// zone's tree.
		Scenes.BuildZone("WhiteZone", -6f, -3f, 2f).treeParmsOverride = white;
	}

	/// <summary>A scenery piece that grows over the view between levels and shrinks back.</summary>
	public static LevelTransitionScale TransitionPiece(string name, float x, float y, float size)
	{
		// Public because Scenes.BuildLevel places one of these hills in every level.
		SpriteRenderer piece = Build.Sprite(name, null, x, y, size, size, new Color(0.5f, 0.5f, 0.45f));
		return piece.gameObject.AddComponent<LevelTransitionScale>();
	}

	public static Signal Signal(GameObject target, string method)
	{
		return new Signal { target = target, method = method };
	}

	static void Intro(LevelScene s)
	{
		s.levelState.isTutorialPlant = true;
		Intro intro = Build.Obj("Intro").AddComponent<Intro>();
		// The horizon starts inactive. Its top sprite is a child at local y 0.5, so it inherits
		// the horizon's 20 by 3 scale, sits 1.5 world units higher and shares its activation.
		intro.horizonSprite = Build.Sprite("Horizon", null, 0f, 1f, 20f, 3f, new Color(1f, 0.9f, 0.7f));
		intro.horizonSprite.gameObject.SetActive(false);
		intro.horizonTopSprite = Build.Sprite("HorizonTop", intro.horizonSprite.transform, 0f, 0.5f);
		// Planting in the level's zone sends ZoomOnPlant to the intro object; this assignment
		// replaces the zone's whole onPlant list.
		s.zone.onPlant = new[] { Signal(intro.gameObject, "ZoomOnPlant") };
	}

	static void Level51(LevelScene s)
	{
		s.levelState.isTutorialPlant = true;
		Build.Obj("Level51").AddComponent<Level51>();
		// The tutorial effect and the gesture icon are handed to LevelState hidden: the effect is
		// inactive and the icon's renderer is disabled.
		s.levelState.treenglishTutorialEffect = Build.Particles("TreenglishTutorialEffect", null, 0f, -2f);
		s.levelState.treenglishTutorialEffect.gameObject.SetActive(false);
		SpriteRenderer icon = Build.Sprite("TreenglishGestureIcon", null, 0.5f, -1.5f, 0.3f, 0.3f);
		icon.enabled = false;
		iTweenEvent swing = icon.gameObject.AddComponent<iTweenEvent>();
		// The swing does not start by itself. When played, it moves the icon one unit along x and
		// back, easing in and out over a second each way.
		swing.playAutomatically = false;
		swing.type = "MoveBy";
		swing.values = new Hashtable { { "x", 1f }, { "time", 1f }, { "looptype", "pingPong" }, { "easetype", "easeInOutSine" } };
		s.levelState.treenglishTutorialGestureIcon = icon;
		Build.Sprite("Vignette", null, 0f, 0f, 1f, 1f, new Color(0f, 0f, 0f, 0.2f)).gameObject.AddComponent<ScaleWithCamera>();
		SpriteRenderer sign = Build.Sprite("Sign", null, 0f, 1f, 0.5f, 0.5f);
		// DistanceAlpha is fully opaque within 1 unit and fully transparent at 4; the sign is its
		// only sprite.
		DistanceAlpha fade = sign.gameObject.AddComponent<DistanceAlpha>();
		fade.sprites = new[] { sign };
		fade.distFullTransparent = 4f;
		fade.distFullOpaque = 1f;
		GUIText caption = Build.Obj("Caption").AddComponent<GUIText>();
		// Rich-text bold tags wrap the level's title, the same text that Scenes.Titles holds for
		// Level51.
		caption.text = "<b>Drift</b>";
		caption.gameObject.AddComponent<TextShadow>();
	}
}
