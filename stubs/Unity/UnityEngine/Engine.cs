// Stand-in for UnityEngine's built-in components and assets: Camera, Animation, Collider, Texture/Texture2D, GUILayout, CrashReport, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // ---------------------------------------------------------------- attributes
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class ContextMenuItemAttribute : Attribute { public ContextMenuItemAttribute(string name, string function) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) { var o = (ScriptableObject)Activator.CreateInstance(t, true); Serialization.InitDefaults(o); return o; }
    }

    // ---------------------------------------------------------------- camera
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public bool orthographic = true;
        public float orthographicSize = 1f;
        public float fieldOfView = 60f;
        public float nearClipPlane = -10f;
        public float farClipPlane = 10f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Depth;
        public bool useOcclusionCulling;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => allCameras.FirstOrDefault(c => c.tag == "MainCamera");
        public static Camera current => main;
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;

        /// <summary>Orthographic projection: the camera's orthographicSize is half the viewport height in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p);
            float h = orthographicSize * 2, w = h * aspect;
            return new Vector3(l.x / w + 0.5f, l.y / h + 0.5f, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var r = pixelRect;
            return ViewportToWorldPoint(new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, p.z));
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = orthographicSize * 2, w = h * aspect;
            return transform.TransformPoint(new Vector3((v.x - 0.5f) * w, (v.y - 0.5f) * h, v.z));
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public void Render() { }
    }

    // ---------------------------------------------------------------- physics
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    // ---------------------------------------------------------------- animation
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public class AnimationClip : Object
    {
        /// <summary>Clips are not loaded here: each lasts one second unless set.</summary>
        public float length = 1f;
        public WrapMode wrapMode;
        public bool legacy = true;
        public float frameRate = 60f;
    }

    /// <summary>A clip's play state; its time runs with the clock while it plays.</summary>
    public class AnimationState
    {
        float m_time, m_at, m_speed = 1f;
        internal bool m_playing;
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public WrapMode wrapMode { get; set; }
        public float weight { get; set; } = 1f;
        public int layer { get; set; }
        public bool enabled { get => m_playing; set { Fold(); m_playing = value; } }
        public float length => clip.length;
        public float speed { get => m_speed; set { Fold(); m_speed = value; } }
        public float time
        {
            get
            {
                float t = m_playing ? m_time + (Time.time - m_at) * m_speed : m_time;
                if (wrapMode == WrapMode.Loop && length > 0) return t;
                return t;
            }
            set { m_time = value; m_at = Time.time; }
        }
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        void Fold() { m_time = time; m_at = Time.time; }

        /// <summary>Playing until the clip's end (or its start, when running backwards); loops never end.</summary>
        internal bool Playing
        {
            get
            {
                if (!m_playing) return false;
                if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) return true;
                float t = time;
                if ((m_speed >= 0 && t >= length) || (m_speed < 0 && t <= 0))
                {
                    m_playing = false;
                    m_time = m_speed >= 0 ? length : 0;
                    return false;
                }
                return true;
            }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        public bool animatePhysics;
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The state of the clip with that name (clips are made on demand, as the scene's would be there).</summary>
        public AnimationState this[string name]
        {
            get
            {
                if (name == null) return null;
                if (!states.TryGetValue(name, out var s))
                {
                    var c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
                    s = new AnimationState { name = name, clip = c, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode };
                    states[name] = s;
                }
                return s;
            }
        }

        public bool isPlaying => states.Values.Any(s => s.Playing);
        public bool IsPlaying(string name) => states.TryGetValue(name, out var s) && s.Playing;
        public bool Play() => clip != null ? Play(clip.name) : false;
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            var s = this[animation];
            foreach (var o in states.Values) if (o != s) o.m_playing = false;
            s.enabled = true;
            if (s.speed < 0) { if (s.time <= 0) s.time = s.length; }
            else if (s.time >= s.length) s.time = 0;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers) { Play(animation); return this[animation]; }
        public void Stop() { foreach (var s in states.Values) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { if (states.TryGetValue(name, out var s)) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (var s in states.Values) s.time = 0; }
        public void Rewind(string name) => this[name].time = 0;
        public void Sample() { }
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) => Play(animation);
        public void AddClip(AnimationClip clip, string newName)
        {
            states[newName] = new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode };
        }
        public void RemoveClip(string clipName) => states.Remove(clipName);
        public int GetClipCount() => states.Count;
        public IEnumerator GetEnumerator() => states.Values.ToList().GetEnumerator();
    }

    // ---------------------------------------------------------------- textures
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public Vector2 texelSize => new Vector2(width == 0 ? 0 : 1f / width, height == 0 ? 0 : 1f / height);
    }

    /// <summary>Keeps a size and plain pixels; LoadImage reads a PNG's or JPEG's real size (pixels are not decoded: white).</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }
        /// <summary>Stand-in: where the image came from, when known.</summary>
        public string url;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width; m_height = height; format = textureFormat;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "white" };
        public static Texture2D blackTexture => new Texture2D(4, 4) { name = "black" };

        Color32[] Pixels => pixels ??= Enumerable.Repeat(new Color32(255, 255, 255, 255), Math.Max(0, m_width * m_height)).ToArray();

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageSize(data, out int w, out int h)) { m_width = m_height = 8; pixels = null; return false; }
            m_width = w; m_height = h; pixels = null;
            return true;
        }
        public bool LoadRawTextureData(byte[] data) => true;

        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    int marker = d[i + 1];
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public Color[] GetPixels() => Pixels.Select(c => (Color)c).ToArray();
        public void SetPixels32(Color32[] colors) { if (colors.Length == m_width * m_height) pixels = (Color32[])colors.Clone(); }
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels(Color[] colors) { if (colors.Length == m_width * m_height) pixels = colors.Select(c => (Color32)c).ToArray(); }
        public Color GetPixel(int x, int y) => m_width * m_height == 0 ? Color.clear : (Color)Pixels[Math.Clamp(y, 0, m_height - 1) * m_width + Math.Clamp(x, 0, m_width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) Pixels[y * m_width + x] = c; }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) { m_width = width; m_height = height; pixels = null; return true; }
        public bool Reinitialize(int width, int height) => Resize(width, height);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; }
    }
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Font : Object { }
    public class TextAsset : Object
    {
        public string text { get; }
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text ?? "");
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
    }

    // ---------------------------------------------------------------- GUI (immediate mode)
    /// <summary>Immediate-mode GUI with no screen: each OnGUI pass records what was drawn; a button reports a click once asked to by Click.</summary>
    public static class GUILayout
    {
        /// <summary>Stand-in: the labels and buttons of the last finished OnGUI pass, in order ("label: ...", "button: ...").</summary>
        public static readonly List<string> lastPass = new List<string>();
        static readonly List<string> current = new List<string>();
        static readonly List<string> clicks = new List<string>();

        /// <summary>Stand-in: the next OnGUI pass reports a click on the first button with that text.</summary>
        public static void Click(string buttonText) => clicks.Add(buttonText);

        public static void Label(string text, params GUILayoutOption[] options) => current.Add("label: " + text);
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            current.Add("button: " + text);
            return clicks.Remove(text);
        }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        internal static void BeginPass() => current.Clear();
        internal static void EndPass()
        {
            lastPass.Clear(); lastPass.AddRange(current);
            clicks.Clear();
        }
        internal static void ResetState() { current.Clear(); lastPass.Clear(); clicks.Clear(); }
    }
    public sealed class GUILayoutOption { }

    // ---------------------------------------------------------------- crash reports
    /// <summary>The crash reports the device kept from earlier runs (none unless a test adds one).</summary>
    public sealed class CrashReport
    {
        static readonly List<CrashReport> all = new List<CrashReport>();
        public readonly DateTime time;
        public readonly string text;
        CrashReport(DateTime time, string text) { this.time = time; this.text = text; }
        public static CrashReport[] reports => all.ToArray();
        public static CrashReport lastReport => all.LastOrDefault();
        public void Remove() => all.Remove(this);
        public static void RemoveAll() => all.Clear();
        /// <summary>Stand-in: records a crash report as a crashed earlier run would have left it.</summary>
        public static CrashReport Add(string text, DateTime time) { var r = new CrashReport(time, text); all.Add(r); return r; }
        internal static void ResetState() => all.Clear();
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
        public static Object Load(string path) => null;
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "device-0001";
        public static string deviceModel => "Phone";
        public static string deviceName => "Phone";
        public static string operatingSystem => "Android OS 10";
        public static int systemMemorySize => 4096;
    }
}
