using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the host as a fresh process would: a new preferences folder, the
/// game's static flags at their start values, GameState and the main menu.
/// </summary>
public static class TestGame
{
	public static readonly StringWriter Output = new StringWriter();
	public static readonly List<string> Log = new List<string>();

	static TestGame()
	{
		Debug.WriteToConsole = false;
		Debug.Logged += line => Log.Add(line);
	}

	/// <summary>The start's own way in: the main menu, or the scene and switches its options name.</summary>
	public static Shell Start(string prefsFolder = null, string scene = null, bool demo = false, bool debug = false)
	{
		ResetStatics();
		Log.Clear();
		// the generator seeds itself from the clock; a fixed seed makes a failure repeatable
		UnityEngine.Random.seed = 1;
		string folder = prefsFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Shell.StartGame(folder, scene, demo, debug);
		return new Shell(Output);
	}

	/// <summary>Starts at a level scene, as --scene does, and runs its first second.</summary>
	public static Shell StartLevel(string level)
	{
		Shell shell = Start(null, level);
		shell.Wait(1f);
		return shell;
	}

	/// <summary>A seed dragged from the ground zone up through its surface.</summary>
	public static Tree Plant(Shell shell, float x = 0f)
	{
		shell.Drag(x, -3f, x, -1.5f, 0.5f);
		return GameState.Instance.activeTree;
	}

	/// <summary>Runs the game until the condition holds or the seconds pass.</summary>
	public static bool Until(Shell shell, float seconds, Func<bool> condition)
	{
		for (float t = 0f; t < seconds; t += 0.1f)
		{
			if (condition()) return true;
			shell.Wait(0.1f);
		}
		return condition();
	}

	static void ResetStatics()
	{
		GameState.showTitle = true;
		GameState.showConstellation = GameState.skipIntroTransition = GameState.isRestart = GameState.allowSkipIntroLevel = false;
		GameState.firstTimePruned = GameState.firstTimeDragged = false;
		GameState.flowerSoundVariant = GameState.numTimesUsedManualCam = 0;
		GameState.replantTutorialPromptLevels.Clear();
		Zone.numZones = Trigger.numTriggers = Fruit.uniqueIdx = BackgroundStar.numStars = 0;
		Util.lines.Clear();
		typeof(ChapterPlanet).GetField("isInitialLoad", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
	}

	/// <summary>Errors the scripts threw, to assert none.</summary>
	public static string Errors()
	{
		return string.Join("\n", Runtime.Errors);
	}
}
