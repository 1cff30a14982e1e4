using System;
using System.IO;

/// <summary>
/// The start: creates the game as Unity would, loads the main menu, then runs the commands read
/// from standard input, one a line, until the input ends or the game quits.
/// Options: --prefs FOLDER keeps the saved preferences there (default: a folder in the temp dir);
/// --scene NAME loads that level or tool scene in place of the main menu, as opening it in the
/// editor would; --demo and --debug set the game's demo and debug switches.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string prefs = Path.Combine(Path.GetTempPath(), "game-host-prefs"), scene = null;
		bool demo = false, debug = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
			else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
			else if (args[i] == "--demo") demo = true;
			else if (args[i] == "--debug") debug = true;
		}

		Shell shell = new Shell(Console.Out);
		try { Shell.StartGame(prefs, scene, demo, debug); }
		catch (ArgumentException e)
		{
			Console.Error.WriteLine(e.Message);
			return 1;
		}
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line.Trim());
			if (!shell.Run(line)) break;
		}
		return 0;
	}
}
