// Stand-in for Unity's engine services: Time (driven by the host's frames), Input (keys the host
// presses, held for one frame), Screen (size the host sets), Application (level loading through
// the host, platform, language; OpenURL logged, Quit recorded for the host, blank screenshots),
// PlayerPrefs (kept in a file), Resources (text files beside the build), Debug (to the console)
// and QualitySettings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Advances by the same frame steps as unscaledTime, including the fixed steps set by
        /// captureFramerate, unlike Unity, where it is the wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        public static int captureFramerate;
        internal static float levelLoadTime;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

        internal static void BeginFrame(float dt)
        {
            float step = captureFramerate > 0 ? 1f / captureFramerate : dt;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
            frameCount++;
        }

        /// <summary>A fresh game: frames count from 0 as in a new process, while the clock keeps
        /// running, as the game's statics expect.</summary>
        internal static void Reset()
        {
            frameCount = 0;
            timeScale = 1f;
            captureFramerate = 0;
        }
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, Alpha5 = 53, Menu = 319 }

    public static class Input
    {
        static readonly List<KeyCode> pressed = new List<KeyCode>();
        static readonly List<KeyCode> down = new List<KeyCode>();
        static readonly List<KeyCode> up = new List<KeyCode>();

        /// <summary>Host: the key goes down on the next frame and comes up on the one after.</summary>
        public static void Press(KeyCode key) { pressed.Add(key); }

        internal static void BeginFrame()
        {
            up.Clear();
            up.AddRange(down);
            down.Clear();
            down.AddRange(pressed);
            pressed.Clear();
        }

        static KeyCode Parse(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "escape": return KeyCode.Escape;
                case "space": return KeyCode.Space;
                case "5": return KeyCode.Alpha5;
                case "menu": return KeyCode.Menu;
            }
            return KeyCode.None;
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// A name this stub does not list gives KeyCode.None, so the call returns false unless None
        /// was pressed, unlike Unity, which throws an ArgumentException for an unknown key name.
        /// </summary>
        public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain settable fields with fixed defaults here, unlike Unity, where they are
        /// read-only and give the current screen size.
        /// </summary>
        public static int width = 768;
        public static int height = 1024;
    }

    public enum RuntimePlatform { Android, WP8Player, MetroPlayerARM, LinuxPlayer }

    public enum SystemLanguage
    {
        Belarusian, Chinese, ChineseSimplified, ChineseTraditional, English, French, German, Italian, Japanese, Korean,
        Portuguese, Russian, Spanish
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        /// <summary>The game's data folder: Assets below the working directory, as in the editor.</summary>
        public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        public static bool isPlaying { get { return true; } }
        /// <summary>The build's level list, in order (the host's).</summary>
        public static List<string> levels = new List<string>();
        /// <summary>The game asked to quit, for the host to stop.</summary>
        public static bool QuitRequested;

        internal static int LevelIndex(string name) { return levels.IndexOf(name); }

        public static void LoadLevel(string name) { Runtime.RequestLevel(name); }

        public static void OpenURL(string url) { Debug.Log("[url] " + url); }
        public static void Quit() { QuitRequested = true; Debug.Log("[quit]"); }

        /// <summary>Writes a blank placeholder image (the capture stand-in renders nothing).</summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            File.WriteAllBytes(filename, Texture2D.BlankPng);
        }
    }

    /// <summary>Preferences kept as one "key\ttype\tvalue" line each in a file.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string folder = Path.Combine(Path.GetTempPath(), "game-prefs");

        /// <summary>Host: where the preferences file lives.</summary>
        public static string Folder
        {
            get { return folder; }
            set { folder = value; values = null; }
        }
        static string FilePath { get { return Path.Combine(folder, "playerprefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length == 2) values[Unescape(parts[0])] = Unescape(parts[1]);
                    }
                return values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
                }
                else b.Append(s[i]);
            }
            return b.ToString();
        }

        public static void Save()
        {
            Directory.CreateDirectory(folder);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> p in Values) lines.Add(Escape(p.Key) + "\t" + Escape(p.Value));
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>
        /// Each set rewrites the whole file at once, unlike Unity, which keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        static void Set(string key, string v) { Values[key] = v; Save(); }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetString(string key, string v) { Set(key, v); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string def) { string v; return Values.TryGetValue(key, out v) ? v : def; }
        public static void SetInt(string key, int v) { Set(key, v.ToString(CultureInfo.InvariantCulture)); }
        public static int GetInt(string key, int def)
        {
            string v; int r;
            return Values.TryGetValue(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : def;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        /// <summary>Host: the Resources folder (copied beside the build by default).</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Only files loaded as TextAsset come back, and only when the asked type accepts a
        /// TextAsset; any other type gives null, unlike Unity, which loads any asset type from
        /// Resources.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path) && type.IsAssignableFrom(typeof(TextAsset)))
                    return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
            return null;
        }
    }

    public static class Debug
    {
        /// <summary>Every line logged, for the host and the tests; also written to the console.</summary>
        public static event Action<string> Logged;
        public static bool WriteToConsole = true;

        static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            if (WriteToConsole) Console.WriteLine(line);
            if (Logged != null) Logged(line);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void Break() { Write("", "[Debug.Break]"); }
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }
}
