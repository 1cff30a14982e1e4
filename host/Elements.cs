using System.Collections;
using UnityEngine;

/// <summary>
/// What each level shows beside the ground zone: its tutorials, story scripts and elements, wired
/// as the level's scene would hold them.
/// </summary>
public static class Elements
{
	static Prefabs P { get { return Scenes.P; } }

	public static void Register()
	{
		Scenes.Elements["Intro"] = Intro;
		Scenes.Elements["Rocks01"] = s => s.levelState.isTutorialPrune = true;
		Scenes.Elements["Light01"] = s => s.levelState.allowTutorialZoom = true;
		Scenes.Elements["Attract00"] = Attract00;
		Scenes.Elements["Level51"] = Level51;
	}

	/// <summary>A scenery piece that grows over the view between levels and shrinks back.</summary>
	public static LevelTransitionScale TransitionPiece(string name, float x, float y, float size)
	{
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
		intro.horizonSprite = Build.Sprite("Horizon", null, 0f, 1f, 20f, 3f, new Color(1f, 0.9f, 0.7f));
		intro.horizonSprite.gameObject.SetActive(false);
		intro.horizonTopSprite = Build.Sprite("HorizonTop", intro.horizonSprite.transform, 0f, 0.5f);
		s.zone.onPlant = new[] { Signal(intro.gameObject, "ZoomOnPlant") };
	}

	static void Attract00(LevelScene s)
	{
		Build.Sprite("TapIcon", null, -1.5f, -1f, 0.3f, 0.3f, new Color(1f, 1f, 1f, 0f));
	}

	static void Level51(LevelScene s)
	{
		s.levelState.isTutorialPlant = true;
		Build.Obj("Level51").AddComponent<Level51>();
		s.levelState.treenglishTutorialEffect = Build.Particles("TreenglishTutorialEffect", null, 0f, -2f);
		s.levelState.treenglishTutorialEffect.gameObject.SetActive(false);
		SpriteRenderer icon = Build.Sprite("TreenglishGestureIcon", null, 0.5f, -1.5f, 0.3f, 0.3f);
		icon.enabled = false;
		iTweenEvent swing = icon.gameObject.AddComponent<iTweenEvent>();
		swing.playAutomatically = false;
		swing.type = "MoveBy";
		swing.values = new Hashtable { { "x", 1f }, { "time", 1f }, { "looptype", "pingPong" }, { "easetype", "easeInOutSine" } };
		s.levelState.treenglishTutorialGestureIcon = icon;
	}
}
