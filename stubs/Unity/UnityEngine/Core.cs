// Stand-in for UnityEngine's static services: Time, PlayerPrefs (a JSON file), Debug, Application, Screen, Input, SleepTimeout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime => inFixed ? fixedDeltaTime : m_delta;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This is the simulated clock advanced by Advance, not real elapsed time as in Unity, so
        /// it stands still between frames.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static bool inFixed;
        internal static float levelLoadTime;
        static float m_delta;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            m_delta = dt * timeScale;
            time += m_delta;
        }

        internal static void ResetClock()
        {
            time = unscaledTime = unscaledDeltaTime = m_delta = fixedTime = levelLoadTime = 0;
            frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f; inFixed = false;
        }
    }

    /// <summary>Kept in &lt;GAME_DATA&gt;/playerprefs.json (GAME_DATA defaults to ./playerdata); written on every change.</summary>
    public static class PlayerPrefs
    {
        static JsonObject data;
        static string file;

        /// <summary>Stand-in: the player's data folder, GAME_DATA (./playerdata when unset).</summary>
        internal static string Folder
        {
            get { string dir = Environment.GetEnvironmentVariable("GAME_DATA"); return string.IsNullOrEmpty(dir) ? "playerdata" : dir; }
        }

        internal static void Load()
        {
            file = Path.Combine(Folder, "playerprefs.json");
            data = null;
            try { if (File.Exists(file)) data = JsonNode.Parse(File.ReadAllText(file)) as JsonObject; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
            data ??= new JsonObject();
        }

        static JsonObject D { get { if (data == null) Load(); return data; } }

        /// <summary>
        /// Every change is written to the file at once, whereas Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, JsonNode v) { D[key] = v; Save(); }
        static JsonValue Get(string key) => D.TryGetPropertyValue(key, out var n) ? n as JsonValue : null;

        public static void SetInt(string key, int value) => Set(key, new JsonObject { ["int"] = value });
        public static void SetString(string key, string value) => Set(key, new JsonObject { ["string"] = value ?? "" });
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Typed(key, "int", out var n) ? n.GetValue<int>() : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Typed(key, "string", out var n) ? n.GetValue<string>() : defaultValue;
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void DeleteKey(string key) { if (D.Remove(key)) Save(); }

        static bool Typed(string key, string type, out JsonValue v)
        {
            v = null;
            if (!D.TryGetPropertyValue(key, out var n) || !(n is JsonObject o) || !o.TryGetPropertyValue(type, out var x)) return false;
            v = x as JsonValue;
            return v != null;
        }

        public static void Save()
        {
            if (file == null) Load();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.WriteAllText(file, D.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e) { Console.WriteLine("Warning: PlayerPrefs not saved: " + e.Message); }
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static void Write(LogType type, string text)
        {
            string prefix = type == LogType.Log ? "Log: " : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Console.WriteLine(prefix + text);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context argument is ignored; in Unity it only links the message to an object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message + FirstFrame(e));
        public static void LogException(Exception e, Object context) => LogException(e);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString()); }

        static string FirstFrame(Exception e)
        {
            // Only the first line of the stack trace is printed, whereas Unity logs the whole
            // trace.
            var st = e.StackTrace;
            if (st == null) return "";
            var line = st.Split('\n')[0].Trim();
            return "\n  " + line;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        /// <summary>The device the game runs as: an Android phone.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// A fixed value, whereas Unity returns the bundle identifier set for the project.
        /// </summary>
        public static string identifier => "com.example.game";

        /// <summary>Stand-in: every address OpenURL was given, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>Stand-in: set by Quit; the player then exits.</summary>
        public static bool quitRequested;

        /// <summary>
        /// Nothing is opened: the address is printed and recorded, whereas Unity hands it to the
        /// system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
            openedURLs.Add(url);
        }
        public static void Quit() { Console.WriteLine("Quit"); quitRequested = true; }

        internal static void ResetState() { openedURLs.Clear(); quitRequested = false; platform = RuntimePlatform.Android; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>A portrait phone screen.</summary>
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        internal static void ResetState() { width = 720; height = 1280; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    /// <summary>No keyboard or touch: keys are down only when a test presses them through Press.</summary>
    public static class Input
    {
        static readonly Dictionary<string, int> down = new Dictionary<string, int>();
        public static bool GetKey(string name) => down.TryGetValue(name.ToLowerInvariant(), out var f) && f == Time.frameCount;
        public static bool GetKey(KeyCode key) => GetKey(key.ToString());
        /// <summary>
        /// GetKeyDown answers exactly as GetKey does; because Press holds a key for just one frame,
        /// the two agree, whereas in Unity a held key stays true for GetKey after its first frame.
        /// </summary>
        public static bool GetKeyDown(string name) => GetKey(name);
        public static bool GetKeyDown(KeyCode key) => GetKey(key);
        /// <summary>Stand-in: holds a key down during the next frame.</summary>
        public static void Press(string key) => down[key.ToLowerInvariant()] = Time.frameCount + 1;
        internal static void ResetState() => down.Clear();
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }
}
