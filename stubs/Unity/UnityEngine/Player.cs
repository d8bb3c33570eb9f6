// Stand-in for the Unity player: the frame loop, the scene's objects, and the typed commands of the text player (Exe entry).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        internal class Timer { public MonoBehaviour owner; public string method; public float at; public Action action; }

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Timer> Timers = new List<Timer>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static int FixedSteps;
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static int pending;
        static bool started;

        /// <summary>Seconds of clock per frame when the player runs frames on its own.</summary>
        public const float FrameTime = 1f / 30f;

        internal static IEnumerable<GameObject> AllGameObjects() => Roots.ToArray().SelectMany(r => r.Descend(true));

        /// <summary>Thread-safe: runs a on the loop at the next frame.</summary>
        public static void Post(Action a) => posted.Enqueue(a);
        public static void BeginPending() => Interlocked.Increment(ref pending);
        public static void EndPending() { if (Interlocked.Decrement(ref pending) < 0) Interlocked.Exchange(ref pending, 0); }

        /// <summary>Calls the [RuntimeInitializeOnLoadMethod]s, "loads" the first scene, runs a first frame and settles.</summary>
        public static void Start()
        {
            started = true;
            var methods = typeof(Player).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).OrderBy(x => x.m.DeclaringType.FullName, StringComparer.Ordinal).ThenBy(x => x.m.Name, StringComparer.Ordinal).ToList();
            // Unity runs the load types before AfterSceneLoad in separate phases, in a fixed
            // order: SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen,
            // BeforeSceneLoad. This stub runs them all in one batch, ordered only by declaring
            // type name and then method name.
            foreach (var (m, a) in methods.Where(x => x.a.loadType != RuntimeInitializeLoadType.AfterSceneLoad))
                Life.Call(null, m, null);
            SceneManagement.SceneManager.LoadFirst();
            foreach (var (m, a) in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad))
                Life.Call(null, m, null);
            Settle();
        }

        public static void Frame() => Frame(FrameTime);

        /// <summary>One frame of dt seconds: posted work, Start, FixedUpdate steps, Update, coroutines, Invoke, LateUpdate, OnGUI, end of frame, Destroy.</summary>
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--)
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            SceneManagement.SceneManager.Progress();
            Each(null);
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                FixedSteps++;
                Time.inFixed = true;
                Each("FixedUpdate");
                Time.inFixed = false;
                StepCoroutines(Coroutine.Phase.Fixed);
            }
            Each("Update");
            StepCoroutines(Coroutine.Phase.Update);
            foreach (var t in Timers.Where(t => t.at <= Time.time).OrderBy(t => t.at).ToList())
            {
                if (!Timers.Remove(t)) continue;
                if (t.owner is object && Object.IsNull(t.owner)) continue;
                try { t.action(); } catch (Exception e) { Debug.LogException(e); }
            }
            Each("LateUpdate");
            // Unity calls OnGUI at least twice a frame (a layout and a repaint pass), plus once
            // per input event. This stub calls it once per frame, wrapped in a single
            // GUILayout.Pass.
            Each("OnGUI");
            StepCoroutines(Coroutine.Phase.EndOfFrame);
            Coroutines.RemoveAll(c => c.done);
            var queue = DestroyQueue.ToList();
            DestroyQueue.Clear();
            // Unity completes a deferred Destroy before rendering, which comes ahead of OnGUI and
            // WaitForEndOfFrame. Here queued objects still read as alive during OnGUI and
            // end-of-frame coroutines, and are destroyed only after them.
            foreach (var o in queue) Object.DestroyImmediate(o);
        }

        static void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (var c in Coroutines.ToArray()) c.Step(phase);
        }

        /// <summary>Calls a message on every enabled behaviour of active objects (scene order), starting them first.</summary>
        static void Each(string message)
        {
            var list = new List<MonoBehaviour>();
            foreach (var root in Roots.ToArray())
                foreach (var g in root.Descend(false))
                    foreach (var c in g.m_components)
                        if (c is MonoBehaviour mb && mb.m_Enabled && !mb.m_destroyed) list.Add(mb);
            foreach (var mb in list)
            {
                if (mb.m_destroyed || !mb.m_Enabled || !mb.gameObject.activeInHierarchy) continue;
                Life.EnsureStarted(mb);
                if (message != null && Life.Has(mb, message) && !mb.m_destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy)
                {
                    if (message == "OnGUI") GUILayout.Pass(mb, () => Life.Message(mb, message));
                    else Life.Message(mb, message);
                }
            }
        }

        /// <summary>Advances the clock by seconds, running frames; a network answer pending is awaited, so it lands in the next frame.</summary>
        public static void Wait(float seconds)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime + 1e-4f < end)
            {
                while (Volatile.Read(ref pending) > 0 && posted.IsEmpty && sw.Elapsed.TotalSeconds < 15) Thread.Sleep(2);
                Frame(Math.Min(FrameTime, end - Time.unscaledTime));
            }
        }

        /// <summary>Runs frames (at least one) until no network answer is pending and nothing is posted; at most ~15 s real time.</summary>
        public static void Settle()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            Frame();
            while ((Volatile.Read(ref pending) > 0 || !posted.IsEmpty || SceneManagement.SceneManager.Loading) && sw.Elapsed.TotalSeconds < 15)
            {
                if (posted.IsEmpty) Thread.Sleep(5);
                double now = sw.Elapsed.TotalSeconds;
                Frame((float)Math.Min(Math.Max(now - last, 0.005), 0.1));
                last = now;
            }
        }

        /// <summary>Destroys all objects, clears the scene, clock to 0, event hooks off; re-reads GAME_DATA.</summary>
        public static void Reset()
        {
            // Network work still in flight finishes first (its callbacks run), so none lands in the next session.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while ((Volatile.Read(ref pending) > 0 || !posted.IsEmpty) && sw.Elapsed.TotalSeconds < 5)
            {
                if (posted.TryDequeue(out var a)) try { a(); } catch (Exception e) { Debug.LogException(e); }
                else Thread.Sleep(5);
            }
            foreach (var r in Roots.ToArray()) Object.DestroyImmediate(r);
            Roots.Clear(); Coroutines.Clear(); Timers.Clear(); DestroyQueue.Clear();
            while (posted.TryDequeue(out _)) { }
            pending = 0; FixedSteps = 0; started = false;
            Time.ResetClock();
            Random.Reset();
            PlayerPrefs.Load();
            Application.ResetState();
            Screen.ResetState();
            Input.ResetState();
            Social.ResetState();
            SceneManagement.SceneManager.ResetState();
        }

        // ------------------------------------------------------------------ typed commands

        /// <summary>Runs one typed command (screen, call, click, wait, quit), then settles; returns what it printed.</summary>
        public static string Execute(string commandLine)
        {
            var old = Console.Out;
            var buf = new StringWriter();
            Console.SetOut(new Tee(old, buf));
            try { Run(commandLine); }
            catch (Exception e) { Console.WriteLine("Error: " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e).Message); }
            finally { Console.Out.Flush(); Console.SetOut(old); }
            return buf.ToString();
        }

        static void Run(string line)
        {
            var args = Tokenize(line);
            if (args.Count == 0 || args[0].StartsWith("#")) return;
            switch (args[0])
            {
                case "screen":
                    PrintScreen(args.Count > 1 ? args[1] : null);
                    return;
                case "wait":
                    Wait(float.Parse(args[1], CultureInfo.InvariantCulture));
                    break;
                case "call":
                    Call(args);
                    break;
                case "click":
                    Click(args);
                    break;
                case "add":
                    Add(args);
                    break;
                case "key":
                    Input.Press(args[1]);
                    break;
                case "quit":
                    Application.quitRequested = true;
                    return;
                default:
                    Console.WriteLine("Unknown command: " + args[0] + " (screen [path], call <path> <Component>.<method> [args], add <path> <Component> [field=value]..., click <path> [x | button text], key <name>, wait <seconds>, quit)");
                    return;
            }
            Settle();
        }

        static List<string> Tokenize(string line)
        {
            var list = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                var sb = new StringBuilder();
                if (line[i] == '"') list.Add("\"" + Quoted(line, ref i));
                else
                {
                    // field="quoted value" keeps the quote mark, as a quoted word does
                    while (i < line.Length && !char.IsWhiteSpace(line[i]))
                        if (line[i] == '"' && sb.Length > 0 && sb[sb.Length - 1] == '=') sb.Append('"').Append(Quoted(line, ref i));
                        else sb.Append(line[i++]);
                    list.Add(sb.ToString());
                }
            }
            return list;
        }

        static string Quoted(string line, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            while (i < line.Length && line[i] != '"')
            {
                if (line[i] == '\\' && i + 1 < line.Length) i++;
                sb.Append(line[i++]);
            }
            i++;
            return sb.ToString();
        }

        /// <summary>An object by path "Root/child/grandchild", active or not.</summary>
        public static GameObject FindPath(string path)
        {
            path = path.Trim('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var root in Roots.ToArray().OrderBy(r => r.activeInHierarchy ? 0 : 1))
            {
                if (root.name != first) continue;
                if (slash < 0) return root;
                var t = root.transform.FindExisting(path.Substring(slash + 1));
                if (t != null) return t.gameObject;
            }
            return null;
        }

        static void PrintScreen(string path)
        {
            if (path == null) { foreach (var r in Roots.ToArray()) Print(r, 0); return; }
            var g = FindPath(path);
            if (g == null) { Console.WriteLine("No object " + path); return; }
            if (!g.activeInHierarchy) { Console.WriteLine(path + " (inactive)"); return; }
            Print(g, 0);
        }

        static void Print(GameObject g, int depth)
        {
            if (!g.activeInHierarchy) return;
            var sb = new StringBuilder(new string(' ', depth * 2)).Append(g.name);
            foreach (var c in g.m_components.ToArray())
            {
                string s = null;
                try { s = c.ScreenText(); } catch (Exception) { }
                if (!string.IsNullOrEmpty(s)) sb.Append("  [").Append(s.Replace("\n", "\\n")).Append(']');
                if (c is MonoBehaviour mb && mb.m_Enabled && mb.m_guiDrawn?.Count > 0) sb.Append("  [gui: ").Append(string.Join(" | ", mb.m_guiDrawn)).Append(']');
            }
            Console.WriteLine(sb.ToString());
            foreach (var c in g.transform.m_children.ToArray()) Print(c.gameObject, depth + 1);
        }

        static void Call(List<string> args)
        {
            if (args.Count < 3 || !args[2].Contains('.')) { Console.WriteLine("Usage: call <path> <Component>.<method> [args]"); return; }
            var g = FindPath(args[1]);
            if (g == null) { Console.WriteLine("No object " + args[1]); return; }
            int dot = args[2].LastIndexOf('.');
            string typeName = args[2].Substring(0, dot), methodName = args[2].Substring(dot + 1);
            var comp = g.m_components.FirstOrDefault(c => !c.m_destroyed && (c.GetType().Name == typeName || c.GetType().FullName == typeName));
            if (comp == null) { Console.WriteLine("No component " + typeName + " on " + args[1]); return; }
            var given = args.Skip(3).ToList();
            var methods = new List<MethodInfo>();
            for (var t = comp.GetType(); t != null; t = t.BaseType)
                methods.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == methodName && !m.IsGenericMethodDefinition));
            foreach (var m in methods)
            {
                var ps = m.GetParameters();
                if (given.Count > ps.Length || given.Count < ps.Count(p => !p.IsOptional)) continue;
                object[] values;
                try { values = ps.Select((p, i) => i < given.Count ? Convert(given[i], p.ParameterType) : p.DefaultValue).ToArray(); }
                catch (Exception) { continue; }
                var r = m.Invoke(comp, values);
                if (r is System.Collections.IEnumerator e && comp is MonoBehaviour mb) mb.StartCoroutine(e);
                else if (m.ReturnType != typeof(void)) Console.WriteLine("=> " + (r ?? "null"));
                return;
            }
            Console.WriteLine("No method " + methodName + " on " + typeName + " taking " + given.Count + " argument(s) like those");
        }

        static object Convert(string arg, Type type)
        {
            bool quoted = arg.StartsWith("\"");
            string s = quoted ? arg.Substring(1) : arg;
            if (!quoted && s.StartsWith("@"))
            {
                var g = FindPath(s.Substring(1)) ?? throw new ArgumentException("no object " + s);
                if (type.IsAssignableFrom(typeof(GameObject))) return g;
                if (typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type) ?? throw new ArgumentException("no " + type.Name);
                throw new ArgumentException("not an object parameter");
            }
            if (!quoted && s == "null" && !type.IsValueType) return null;
            var u = Nullable.GetUnderlyingType(type) ?? type;
            if (u == typeof(string) || u == typeof(object)) return s;
            if (u == typeof(Events.UnityEvent))
            {
                // A persistent call: the event runs the given call line.
                var ev = new Events.UnityEvent();
                var line = Tokenize("call " + s);
                ev.AddListener(() => Call(line));
                return ev;
            }
            if (!quoted && (s.StartsWith("[") || s.StartsWith("{"))) return FromJson(LitJson.JsonMapper.ToObject(s), u);
            if (u.IsEnum) return Enum.Parse(u, s, true);
            if (u.GetConstructor(new[] { typeof(object) }) is ConstructorInfo wrap) return wrap.Invoke(new object[] { s });
            if (u == typeof(bool)) return bool.Parse(s);
            return System.Convert.ChangeType(s, u, CultureInfo.InvariantCulture);
        }

        /// <summary>A JSON array for an array or list, an object for a class or struct (its serialized fields by name), else a value as Convert takes it.</summary>
        static object FromJson(LitJson.JsonData j, Type type)
        {
            if (j == null) return null;
            if (!j.IsArray && !j.IsObject) return Convert(j.IsString ? (string)j : j.ToJson(), type);
            if (j.IsArray)
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                for (int i = 0; i < j.Count; i++) list.Add(FromJson(j[i], et));
                if (!type.IsArray) return list;
                var a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            var o = Activator.CreateInstance(type, true);
            foreach (string key in j.Keys)
            {
                var f = Field(type, key);
                f.SetValue(o, FromJson(j[key], f.FieldType));
            }
            return o;
        }

        static FieldInfo Field(Type type, string name) =>
            Serialization.Fields(type).FirstOrDefault(f => f.Name == name) ?? throw new ArgumentException("no serialized field " + name + " in " + type.Name);

        /// <summary>add: puts the component on the object of the path (making the missing objects), with the named serialized fields set before it wakes; a field set to null stays empty.</summary>
        static void Add(List<string> args)
        {
            var types = typeof(Player).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            var type = args.Count < 3 ? null : types.FirstOrDefault(t => t.FullName == args[2]) ?? types.FirstOrDefault(t => t.Name == args[2]);
            if (type == null) { Console.WriteLine(args.Count < 3 ? "Usage: add <path> <Component> [field=value]..." : "No component " + args[2]); return; }
            var parts = args[1].Trim('/').Split('/');
            GameObject g = null;
            var made = new List<GameObject>();
            for (int i = 0; i < parts.Length; i++)
            {
                var found = FindPath(string.Join("/", parts, 0, i + 1));
                if (found == null)
                {
                    made.Add(found = new GameObject(parts[i]));
                    if (g != null) found.transform.SetParent(g.transform, false);
                }
                g = found;
            }
            var before = g.Descend(true).ToList();
            bool active = g.m_activeSelf;
            g.m_activeSelf = false;   // it wakes once its fields are set, as on an inactive object
            try
            {
                var c = g.AddComponent(type);
                var empty = new List<string>();
                foreach (var a in args.Skip(3))
                {
                    var kv = a.Split('=', 2);
                    var f = Field(type, kv[0]);
                    f.SetValue(c, Convert(kv.Length < 2 ? throw new ArgumentException("field=value expected: " + a) : kv[1], f.FieldType));
                    if (kv[1] == "null") empty.Add(kv[0]);
                }
                if (c is MonoBehaviour mb && mb.m_needsFill) { mb.m_needsFill = false; Placeholders.Fill(mb, empty); }
            }
            finally
            {
                g.m_activeSelf = active;
                if (g.activeInHierarchy) Life.Activate(g);
            }
            made.AddRange(g.Descend(true).Except(before));
            Console.WriteLine("Added " + type.Name + " to " + args[1] + (made.Count > 0 ? "; made " + string.Join(", ", made.Select(PathOf)) : ""));
        }

        static string PathOf(GameObject g) => g.transform.m_parent == null ? g.name : PathOf(g.transform.m_parent.gameObject) + "/" + g.name;

        static void Click(List<string> args)
        {
            if (args.Count < 2) { Console.WriteLine("Usage: click <path> [x | button text]"); return; }
            var g = FindPath(args[1]);
            if (g == null) { Console.WriteLine("No object " + args[1]); return; }
            if (!g.activeInHierarchy) { Console.WriteLine(args[1] + " is not active"); return; }
            if (args.Count > 2 && (args[2].StartsWith("\"") || !float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            {
                // a GUI button: the next OnGUI pass of the object's behaviours reports a click on its first button with that text
                var guis = g.m_components.OfType<MonoBehaviour>().Where(mb => Life.Has(mb, "OnGUI")).ToList();
                if (guis.Count == 0) Console.WriteLine("No OnGUI on " + args[1]);
                foreach (var mb in guis) (mb.m_guiClicks ??= new List<string>()).Add(args[2].TrimStart('"'));
                return;
            }
            float x = args.Count > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 0f;
            var cam = typeof(Player).Assembly.GetType("UICamera");
            var f = cam?.GetField("lastWorldPosition", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) f.SetValue(null, new Vector3(x, 0, 0));
            else cam?.GetProperty("lastWorldPosition", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, new Vector3(x, 0, 0));
            g.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>The Exe entry: starts the game, then runs commands from standard input until quit.</summary>
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (!started) { PlayerPrefs.Load(); Start(); }
            bool echo = Console.IsInputRedirected;
            string line;
            while (!Application.quitRequested && (line = Console.In.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0) Console.WriteLine("> " + line);
                Run2(line);
            }
            PlayerPrefs.Save();
            return 0;
        }

        static void Run2(string line)
        {
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("Error: " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e).Message); }
        }

        sealed class Tee : TextWriter
        {
            readonly TextWriter a, b;
            public Tee(TextWriter a, TextWriter b) { this.a = a; this.b = b; }
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) { a.Write(value); b.Write(value); }
            public override void Write(string value) { a.Write(value); b.Write(value); }
            public override void WriteLine(string value) { a.WriteLine(value); b.WriteLine(value); }
            public override void Flush() { a.Flush(); b.Flush(); }
        }
    }
}
