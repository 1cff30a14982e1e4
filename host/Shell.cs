/*
 * Runs the game without a screen, driven by text commands. StartGame resets the shared static
 * state and loads the main menu, a level or a named scene. Run splits each command line and sends
 * it to a method that either advances fixed 1/30 s frames or posts a finger, key or button press
 * and then advances frames so the game sees the input. Show builds a text picture of what is on
 * screen and in play. StartGame must come before any command, and every input method stops
 * advancing once the game asks to quit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// The start's side of the engine: starts the game as Unity would, runs frames, and turns the
/// commands of its input (wait, tap, drag, pinch, key, click, show) into time, touches, keys and
/// button presses.
/// </summary>
public class Shell
{
	/// <summary>
	/// Every frame moves the game clock by this fixed step, so seconds turn into frame counts: one
	/// second of waiting is 30 frames.
	/// </summary>
	public const float FrameTime = 1f / 30f;
	/// <summary>
	/// Invariant culture makes commands parse and Show print with a dot as the decimal mark on any
	/// machine: "0.5" reads as one half everywhere.
	/// </summary>
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	/// <summary>
	/// Receives the feedback lines of Run, Key and Click and, through Run, the text of Show.
	/// </summary>
	readonly TextWriter output;

	public Shell(TextWriter output)
	{
		this.output = output;
	}

	/// <summary>A fresh game: the demo and debug switches as the build sets them, GameState from its
	/// scene data, then the main menu, or the named scene: a level through GameState as the planet
	/// would load it, or a tool scene.</summary>
	public static GameState StartGame(string prefsFolder, string scene = null, bool demo = false, bool debug = false)
	{
		// These switches are static and outlive a game, so each start sets all of them again
		// rather than keeping the last game's values.
		GameState.DEMO_MODE = demo;
		GameState.DEBUG_MODE = GameState.debugCollision = GameState.debugScore = debug;
		Runtime.Reset();
		// Clearing the quit request lets Frames and Run work again after an earlier game in the
		// same process quit.
		Application.QuitRequested = false;
		PlayerPrefs.Folder = prefsFolder;
		Scenes.Install();
		// IndexOf gives -1 for null and for names that are not levels. A named scene must be
		// either a level or a key of Scenes.Elements, and an unknown name throws before any
		// GameState is created.
		int level = Array.IndexOf(Scenes.Levels, scene);
		if (scene != null && level < 0 && !Scenes.Elements.ContainsKey(scene)) throw new ArgumentException("no scene " + scene);
		GameState gs = Scenes.CreateGameState();
		if (scene == null) Runtime.LoadNow(Scenes.MainMenu);
		else
		{
			if (level >= 0) gs.LoadLevel(level);
			else Application.LoadLevel(scene);
			// A named scene gets one frame after loading, so the caller starts from a frame of
			// that scene, not from the bare load.
			Runtime.Frame(FrameTime);
		}
		return gs;
	}

	//--------------------
	// Time and input
	//--------------------
	public void Frames(int count)
	{
		// The loop checks for a quit request before each frame, so a frame that quits ends the run
		// early.
		for (int i = 0; i < count && !Application.QuitRequested; i++) Runtime.Frame(FrameTime);
	}

	public void Wait(float seconds)
	{
		// Seconds are rounded to whole frames, with at least one: Wait(0.1) gives 3 frames, and
		// Wait(0) still runs 1.
		Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));
	}

	static Vector2 Screenward(float x, float y)
	{
		// Command coordinates are world units at z 0. The main camera turns them into screen
		// pixels, so the same numbers hit a different pixel after the camera moves.
		Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
		return new Vector2(s.x, s.y);
	}

	public void Tap(float x, float y)
	{
		// The finger stays down for one frame and is then lifted for one more frame, so the game
		// sees both the touch and the release.
		EasyTouch.SetFinger(0, Screenward(x, y));
		Frames(1);
		EasyTouch.LiftFinger(0);
		Frames(1);
	}

	/// <summary>One finger from (x1, y1) to (x2, y2) over the given seconds, in world units as the
	/// drag starts.</summary>
	public void Drag(float x1, float y1, float x2, float y2, float seconds)
	{
		// With 0.5 seconds there are 15 steps. The loop runs i = 0 to 15, which is 16 frames from
		// exactly the start point to exactly the end point, and a last frame then sees the lift.
		int steps = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
		// the finger moves across the screen, so a drag that pans the camera stays the drag it was
		Vector2 from = Screenward(x1, y1), to = Screenward(x2, y2);
		for (int i = 0; i <= steps; i++)
		{
			EasyTouch.SetFinger(0, Vector2.Lerp(from, to, (float)i / steps));
			Frames(1);
		}
		EasyTouch.LiftFinger(0);
		Frames(1);
	}

	/// <summary>Two fingers about (x, y) whose distance grows by the factor (shrinks below 1).</summary>
	public void Pinch(float x, float y, float factor)
	{
		Vector2 center = Screenward(x, y);
		// The fingers start 15% of the screen height apart on a horizontal line through the
		// center. A factor of 2 ends them 30% apart. Each of the 16 steps keeps them symmetric
		// about the center.
		float start = Screen.height * 0.15f;
		const int steps = 15;
		for (int i = 0; i <= steps; i++)
		{
			float half = start * Mathf.Lerp(1f, factor, (float)i / steps) / 2f;
			EasyTouch.SetFinger(0, center - new Vector2(half, 0f));
			EasyTouch.SetFinger(1, center + new Vector2(half, 0f));
			Frames(1);
		}
		EasyTouch.LiftFinger(0);
		EasyTouch.LiftFinger(1);
		Frames(1);
	}

	public void Key(string name)
	{
		KeyCode key;
		// Enum.TryParse accepts numeric strings, so "5" would parse as the raw value 5 instead of
		// the digit key. IsDefined then rejects numbers that name no KeyCode.
		if (name == "5") name = "Alpha5";
		if (!Enum.TryParse(name, true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
		{
			output.WriteLine("no key " + name);
			return;
		}
		Input.Press(key);
		// Two frames follow the press, so the key has been handled before the next command.
		Frames(2);
	}

	public static Button FindButton(string name)
	{
		// Unity returns only active objects here. The first button with a matching name wins, so
		// two buttons with the same name make the result depend on search order.
		foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
			if (b.name == name) return b;
		return null;
	}

	public bool Click(string name)
	{
		Button b = FindButton(name);
		if (b == null) { output.WriteLine("no button " + name + " on screen"); return false; }
		// A button that is on screen but refuses the press is reported, and no frame is run.
		if (!b.Press()) { output.WriteLine(name + " does not respond now"); return false; }
		output.WriteLine("clicked " + name);
		Frames(1);
		return true;
	}

	//--------------------
	// Commands
	//--------------------
	static float F(string s) { return float.Parse(s, Inv); }

	/// <summary>Runs one command line; false when the game has quit.</summary>
	public bool Run(string line)
	{
		// Tokens are split on spaces and tabs. Blank lines and lines starting with # are skipped,
		// and the game counts as still running.
		string[] a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#")) return true;
		try
		{
			switch (a[0].ToLowerInvariant())
			{
				case "wait": Wait(F(a[1])); break;
				case "tap": Tap(F(a[1]), F(a[2])); break;
				case "drag": Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4]), F(a[5])); break;
				case "pinch": Pinch(F(a[1]), F(a[2]), F(a[3])); break;
				case "key": Key(a[1]); break;
				case "click": Click(a[1]); break;
				case "show": output.Write(Show()); break;
				default: output.WriteLine("unknown command: " + a[0]); break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
		{
			output.WriteLine("bad command: " + line);
		}
		// Returns true until some frame has asked to quit.
		return !Application.QuitRequested;
	}

	//--------------------
	// The text picture
	//--------------------
	static string V(Vector3 v) { return string.Format(Inv, "({0:0.00}, {1:0.00})", v.x, v.y); }

	static bool Shown(Component c)
	{
		// A component counts as shown only if it is active and no CanvasGroup on it or on any
		// ancestor has alpha 0. For example, a Text under a group at alpha 0 is hidden even though
		// it is active.
		if (!c.gameObject.activeInHierarchy) return false;
		for (Transform t = c.transform; t != null; t = t.parent)
		{
			CanvasGroup g = t.GetComponent<CanvasGroup>();
			if (g != null && g.alpha <= 0f) return false;
		}
		return true;
	}

	public static string Show()
	{
		StringBuilder s = new StringBuilder();
		GameState gs = GameState.Instance;
		Camera cam = Camera.main;
		// The output is line based: scene and time, camera, the visible groups, texts and
		// interactable buttons, then planet, music, debug and level details when they exist.
		s.AppendFormat(Inv, "scene: {0}  time {1:0.0}s\n", Application.loadedLevelName, Time.time);
		if (cam != null)
			s.AppendFormat(Inv, "camera: {0} size {1:0.00} fade {2:0.00}\n", V(cam.transform.position), cam.orthographicSize, iTween.CameraFadeAlpha);
		s.Append("gui:");
		// Groups that carry a Button or a Text are left out here, since those already appear on
		// their own lines.
		foreach (CanvasGroup g in UnityEngine.Object.FindObjectsOfType<CanvasGroup>())
			if (Shown(g) && g.GetComponent<Button>() == null && g.GetComponent<Text>() == null)
				s.AppendFormat(Inv, " {0}({1:0.00})", g.name, g.alpha);
		s.Append("\ntexts:");
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
			if (Shown(t) && t.enabled && !string.IsNullOrEmpty(t.text)) s.AppendFormat(" {0}=\"{1}\"", t.name, t.text);
		s.Append("\nbuttons:");
		foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
			if (Shown(b) && b.IsInteractable()) s.Append(" " + b.name);
		s.Append("\n");

		if (ChapterPlanet.Instance != null)
		{
			ChapterPlanet p = ChapterPlanet.Instance;
			s.AppendFormat(Inv, "planet: angle {0:0.0} chapter {1} last unlocked {2}{3}\n", p.transform.eulerAngles.z, p.GetCurrChapterIndex() + 1,
				gs.GetLastUnlockedChapter() + 1, p.transitioningToNewChapter ? " (turning to a new chapter)" : "");
		}
		if (Music.Instance != null)
			s.AppendFormat(Inv, "music: {0} volume {1:0.00}{2}\n", Music.Instance.audio.clip != null ? Music.Instance.audio.clip.name : "none",
				Music.Instance.audio.volume, Music.Instance.audio.mute ? " muted" : "");
		// The line count is half the vertex count, since each line uses two vertices.
		if (GameState.DEBUG_MODE) s.AppendFormat("debug lines: {0}\n", GL.Vertices.Count / 2);
		LevelState ls = LevelState.Instance;
		// Level details appear only while a level is being played and a player exists.
		if (ls != null && gs.IsPlayingLevel() && gs.player != null)
		{
			Player pl = gs.player;
			s.AppendFormat(Inv, "level {0} \"{1}\": flowers {2}/{3} secret {4} cuts {5}{6}{7}{8}{9}\n", gs.levelIndex, gs.GetLevelText(gs.levelIndex),
				pl.fruitScore, ls.goalFruitScore, pl.secretScore, pl.GetNumCuts(), ls.HasWonLevel() ? " WON" : "", ls.lostLevel ? " LOST" : "",
				ls.IsFinishingLevel() ? " finishing" : "", Time.timeScale == 0f ? " PAUSED" : "");
			foreach (DragNode n in UnityEngine.Object.FindObjectsOfType<DragNode>())
				s.AppendFormat(Inv, "node {0} at {1}{2}{3}\n", n.name, V(n.transform.position), n is TreeNode && ((TreeNode)n).discovered ? " discovered" : "",
					n.collider2D.enabled ? "" : " off");
			List<Tree> trees = new List<Tree>(gs.trees);
			// The white tree is added after the ordinary trees, so its index in the output follows
			// theirs.
			if (gs.whiteTree != null) trees.Add(gs.whiteTree);
			for (int i = 0; i < trees.Count; i++)
			{
				Tree tree = trees[i];
				TreeBranch[] branches = tree.GetTreeBranches();
				int depth = 0;
				// Depth is the largest depth among the non-null branches, and 0 for a tree with
				// none.
				foreach (TreeBranch b in branches) if (b != null) depth = Mathf.Max(depth, b.depth);
				Bounds bounds = tree.GetFullBounds();
				s.AppendFormat(Inv, "{0}tree {1} at {2}: {3}{4}{5}, {6} branches, depth {7}, energy {8:0.00}, bounds {9}-{10}\n", tree.parms.isWhite ? "white " : "", i, V(tree.transform.position),
					tree.IsPlanted() ? "planted" : "placing", tree.currentlyGrowing ? " growing" : "", tree.isDecaying ? " decaying" : (tree.finishedGrowing ? " done" : ""),
					branches.Count(b => b != null), depth, tree.GetEnergy(), V(bounds.min), V(bounds.max));
			}
		}
		return s.ToString();
	}
}
