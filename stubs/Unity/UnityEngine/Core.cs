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
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float smoothDeltaTime => m_delta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime => fixedTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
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

        internal static void Load()
        {
            string dir = Environment.GetEnvironmentVariable("GAME_DATA");
            if (string.IsNullOrEmpty(dir)) dir = "playerdata";
            file = Path.Combine(dir, "playerprefs.json");
            data = null;
            try { if (File.Exists(file)) data = JsonNode.Parse(File.ReadAllText(file)) as JsonObject; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
            data ??= new JsonObject();
        }

        static JsonObject D { get { if (data == null) Load(); return data; } }

        static void Set(string key, JsonNode v) { D[key] = v; Save(); }
        static JsonValue Get(string key) => D.TryGetPropertyValue(key, out var n) ? n as JsonValue : null;

        public static void SetInt(string key, int value) => Set(key, new JsonObject { ["int"] = value });
        public static void SetFloat(string key, float value) => Set(key, new JsonObject { ["float"] = value });
        public static void SetString(string key, string value) => Set(key, new JsonObject { ["string"] = value ?? "" });
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Typed(key, "int", out var n) ? n.GetValue<int>() : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Typed(key, "float", out var n) ? n.GetValue<float>() : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Typed(key, "string", out var n) ? n.GetValue<string>() : defaultValue;
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void DeleteKey(string key) { if (D.Remove(key)) Save(); }
        public static void DeleteAll() { D.Clear(); Save(); }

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
        public static bool isDebugBuild => true;
        static void Write(LogType type, string text)
        {
            string prefix = type == LogType.Log ? "Log: " : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Console.WriteLine(prefix + text);
            Application.Raise(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message + FirstFrame(e));
        public static void LogException(Exception e, Object context) => LogException(e);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString()); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void Break() { }

        static string FirstFrame(Exception e)
        {
            var st = e.StackTrace;
            if (st == null) return "";
            var line = st.Split('\n')[0].Trim();
            return "\n  " + line;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { Arabic = 1, English = 10, French = 14, German = 15, Spanish = 34, Unknown = 42 }

    public static class Application
    {
        /// <summary>The device the game runs as: an Android phone.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version { get; set; } = "1.0";
        public static string identifier => "com.example.game";
        public static string productName => "Game";
        public static string companyName => "Company";
        public static string unityVersion => "2019.4.0f1";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string persistentDataPath => Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA") is string d && d.Length > 0 ? d : "playerdata");
        public static string temporaryCachePath => Path.GetTempPath();
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Stand-in: every address OpenURL was given, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>Stand-in: set by Quit; the player then exits.</summary>
        public static bool quitRequested;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
            openedURLs.Add(url);
        }
        public static void Quit() { Console.WriteLine("Quit"); quitRequested = true; }
        public static void Quit(int exitCode) => Quit();

        internal static void ResetState()
        {
            openedURLs.Clear(); quitRequested = false; logMessageReceived = null;
            platform = RuntimePlatform.Android; version = "1.0"; systemLanguage = SystemLanguage.English;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Screen
    {
        /// <summary>A portrait phone screen.</summary>
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi => 320;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool fullScreen { get; set; } = true;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static Rect safeArea => new Rect(0, 0, width, height);
        internal static void ResetState() { width = 720; height = 1280; sleepTimeout = SleepTimeout.SystemSetting; orientation = ScreenOrientation.Portrait; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId; public Vector2 position; public Vector2 deltaPosition; public TouchPhase phase; public int tapCount;
    }

    /// <summary>No keyboard or touch: keys are down only when a test presses them through Press.</summary>
    public static class Input
    {
        static readonly Dictionary<string, int> down = new Dictionary<string, int>();
        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        public static Touch[] touches => new Touch[0];
        public static bool anyKey => down.ContainsValue(Time.frameCount);
        public static bool anyKeyDown => anyKey;
        public static bool multiTouchEnabled { get; set; }
        public static bool GetKey(string name) => down.TryGetValue(name.ToLowerInvariant(), out var f) && f == Time.frameCount;
        public static bool GetKey(KeyCode key) => GetKey(key.ToString());
        public static bool GetKeyDown(string name) => GetKey(name);
        public static bool GetKeyDown(KeyCode key) => GetKey(key);
        public static bool GetKeyUp(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
        public static bool GetButtonDown(string buttonName) => false;
        /// <summary>Stand-in: holds a key down during the next frame.</summary>
        public static void Press(string key) => down[key.ToLowerInvariant()] = Time.frameCount + 1;
        internal static void ResetState() => down.Clear();
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, RightShift = 303, LeftControl = 306, RightControl = 305, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }
}
