// Stand-in for UnityEngine's built-in components and assets: Camera, Animation, Collider, Texture/Texture2D, GUILayout, CrashReport, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // ---------------------------------------------------------------- attributes
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    // ---------------------------------------------------------------- camera
    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public float orthographicSize = 1f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => allCameras.FirstOrDefault(c => c.tag == "MainCamera");
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);

        /// <summary>Orthographic: orthographicSize is half the view's height in world units, centred on the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var r = pixelRect;
            var l = transform.InverseTransformPoint(p);
            float h = orthographicSize * 2, w = r.height == 0 ? h : h * r.width / r.height;
            return new Vector3(r.x + (l.x / w + 0.5f) * r.width, r.y + (l.y / h + 0.5f) * r.height, l.z);
        }

        /// <summary>Where on the screen the camera draws (its viewport) and how much it shows, or that it is off.</summary>
        public override string ScreenText() => enabled ? "camera " + rect + " size " + orthographicSize.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : "camera off";
    }

    // ---------------------------------------------------------------- physics
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    // ---------------------------------------------------------------- animation
    public class AnimationClip : Object
    {
        /// <summary>Clips are not loaded here: each lasts one second.</summary>
        public float length = 1f;
    }

    /// <summary>A clip's play state; its time runs with the clock while it plays, to the clip's end (or start, backwards).</summary>
    public class AnimationState
    {
        float m_time, m_at, m_speed = 1f;
        internal bool m_playing;
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get => Playing; set { Fold(); m_playing = value; } }
        public float length => clip.length;
        public float speed { get => m_speed; set { Fold(); m_speed = value; } }
        public float time
        {
            get => m_playing ? Math.Clamp(m_time + (Time.time - m_at) * m_speed, 0, length) : m_time;
            set { m_time = value; m_at = Time.time; }
        }
        void Fold() { m_time = time; m_at = Time.time; }

        internal bool Playing
        {
            get
            {
                if (m_playing && (m_speed >= 0 ? time >= length : time <= 0)) { m_time = time; m_playing = false; }
                return m_playing;
            }
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The state of the clip with that name (made on demand, as the scene's clips would be there).</summary>
        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out var s))
                    states[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : new AnimationClip { name = name } };
                return s;
            }
        }

        public bool isPlaying => states.Values.Any(s => s.Playing);
        public bool IsPlaying(string name) => states.TryGetValue(name, out var s) && s.Playing;
        public bool Play() => clip != null && Play(clip.name);
        /// <summary>Plays from the state's time (from the start, or the end when running backwards, once finished); stops the others.</summary>
        public bool Play(string animation)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            var s = this[animation];
            foreach (var o in states.Values) if (o != s) o.m_playing = false;
            if (s.speed < 0 ? s.time <= 0 : s.time >= s.length) s.time = s.speed < 0 ? s.length : 0;
            s.enabled = true;
            return true;
        }
        public void Stop() { foreach (var s in states.Values) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { if (states.TryGetValue(name, out var s)) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (var s in states.Values) s.time = 0; }
        public void Sample() { }
    }

    // ---------------------------------------------------------------- textures
    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
    }

    /// <summary>A size and plain pixels; LoadImage reads a PNG's or JPEG's real size (pixels are not decoded: white).</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;
        /// <summary>Stand-in: where the image came from, when known.</summary>
        public string url;

        public Texture2D(int width, int height) { m_width = width; m_height = height; }

        Color32[] Pixels => pixels ??= Enumerable.Repeat(new Color32(255, 255, 255, 255), Math.Max(0, m_width * m_height)).ToArray();

        public bool LoadImage(byte[] data)
        {
            pixels = null;
            if (!ImageSize(data, out int w, out int h)) { m_width = m_height = 8; return false; }
            m_width = w; m_height = h;
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int marker = d[i + 1];
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            return false;
        }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels32(Color32[] colors) { if (colors.Length == m_width * m_height) pixels = (Color32[])colors.Clone(); }
        public void Apply() { }
    }

    // ---------------------------------------------------------------- GUI (immediate mode)
    /// <summary>Immediate-mode GUI with no screen: each behaviour's OnGUI pass records what it drew; a button reports a click the player's click command asked for.</summary>
    public static class GUILayout
    {
        static List<string> drawn, clicks;

        public static void Label(string text) => drawn?.Add(text);
        public static bool Button(string text)
        {
            drawn?.Add(text);
            return clicks != null && clicks.Remove(text);
        }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }

        /// <summary>An OnGUI pass of the behaviour: with clicks waiting, an event pass that reports them, then the repaint pass whose drawing the screen shows.</summary>
        internal static void Pass(MonoBehaviour mb, Action onGui)
        {
            try
            {
                if (mb.m_guiClicks?.Count > 0)
                {
                    drawn = new List<string>(); clicks = mb.m_guiClicks;
                    onGui();
                    clicks.Clear(); clicks = null;
                }
                drawn = new List<string>();
                onGui();
                mb.m_guiDrawn = drawn;
            }
            finally { drawn = null; clicks = null; }
        }
    }

    // ---------------------------------------------------------------- crash reports
    /// <summary>The crash reports the device kept from earlier runs: one file a report in the CrashReports folder of the player's data folder (its text the content, its time the last write time).</summary>
    public sealed class CrashReport
    {
        readonly string file;
        public readonly DateTime time;
        public readonly string text;
        CrashReport(string file) { this.file = file; time = File.GetLastWriteTime(file); text = File.ReadAllText(file); }

        /// <summary>Stand-in: the folder the reports are kept in.</summary>
        public static string Folder => Path.Combine(PlayerPrefs.Folder, "CrashReports");
        public static CrashReport[] reports =>
            Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(f => new CrashReport(f)).OrderBy(r => r.time).ThenBy(r => r.file, StringComparer.Ordinal).ToArray() : new CrashReport[0];
        public void Remove() => File.Delete(file);
    }

}
