using System;
using System.IO;

/// <summary>
/// The start: creates the game as Unity would, loads the main menu, then runs the commands read
/// from standard input, one a line, until the input ends or the game quits.
/// Options: --prefs FOLDER keeps the saved preferences there (default: a folder in the temp dir).
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string prefs = Path.Combine(Path.GetTempPath(), "game-host-prefs");
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--prefs") prefs = args[i + 1];

		Shell shell = new Shell(Console.Out);
		Shell.StartGame(prefs);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line.Trim());
			if (!shell.Run(line)) break;
		}
		return 0;
	}
}
