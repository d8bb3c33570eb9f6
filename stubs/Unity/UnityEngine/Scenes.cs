// Stand-in for UnityEngine.SceneManagement and AsyncOperation: one scene list, scenes that hold what code builds in sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float m_progress;
        public bool isDone => done;
        public float progress => done ? 1f : m_progress;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { done = true; m_progress = 1f; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int index;
        internal string m_name;
        public string name => m_name;
        public int buildIndex => index;
        public bool isLoaded => m_name != null;
        public string path => "Assets/Scenes/" + m_name + ".unity";
        public bool IsValid() => m_name != null;
        public int rootCount => Player.Roots.Count;
        public GameObject[] GetRootGameObjects() => Player.Roots.ToArray();
        public static bool operator ==(Scene a, Scene b) => a.m_name == b.m_name;
        public static bool operator !=(Scene a, Scene b) => a.m_name != b.m_name;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => m_name?.GetHashCode() ?? 0;
    }

    /// <summary>Scenes hold nothing of their own: loading one destroys the objects not kept by DontDestroyOnLoad
    /// and raises sceneLoaded, where the start builds what the scene would hold.</summary>
    public static class SceneManager
    {
        /// <summary>Stand-in: the build's scene list (the first is loaded at start).</summary>
        public static readonly List<string> scenesInBuild = new List<string> { "bootstrap", "Main" };
        static Scene active;
        static readonly List<(AsyncOperation op, int index, LoadSceneMode mode)> loading = new List<(AsyncOperation, int, LoadSceneMode)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => active.isLoaded ? 1 : 0;
        public static int sceneCountInBuildSettings => scenesInBuild.Count;
        public static Scene GetActiveScene() => active;
        public static bool SetActiveScene(Scene scene) => scene == active;
        public static Scene GetSceneByName(string name) => active.name == name ? active : default;
        public static Scene GetSceneAt(int index) => active;
        internal static bool Loading => loading.Any(l => l.op.allowSceneActivation);

        internal static void LoadFirst() => Load(0, LoadSceneMode.Single);

        static int IndexOf(string name)
        {
            int i = scenesInBuild.FindIndex(s => s == name || s.EndsWith("/" + name));
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return i;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { int i = IndexOf(sceneName); if (i >= 0) LoadScene(i, mode); }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        /// <summary>As Unity: the load happens at the next frame.</summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => loading.Add((new AsyncOperation { m_progress = 0.9f }, sceneBuildIndex, mode));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { int i = IndexOf(sceneName); return i < 0 ? null : LoadSceneAsync(i, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            loading.Add((op, sceneBuildIndex, mode));
            return op;
        }

        /// <summary>Each frame: a loading scene reaches 0.9, and loads once activation is allowed.</summary>
        internal static void Progress()
        {
            foreach (var l in loading.ToList())
            {
                if (l.op.m_progress < 0.9f) { l.op.m_progress = 0.9f; continue; }
                if (!l.op.allowSceneActivation) continue;
                loading.Remove(l);
                Load(l.index, l.mode);
                l.op.Complete();
            }
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var old = active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var r in Player.Roots.ToArray())
                    if (!r.m_dontDestroy) Object.DestroyImmediate(r);
                if (old.isLoaded) sceneUnloaded?.Invoke(old);
            }
            active = new Scene { index = index, m_name = index >= 0 && index < scenesInBuild.Count ? scenesInBuild[index] : "Scene" + index };
            Time.levelLoadTime = Time.time;
            if (old != active) activeSceneChanged?.Invoke(old, active);
            sceneLoaded?.Invoke(active, mode);
        }

        internal static void ResetState()
        {
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            loading.Clear(); active = default;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        public void RemoveAllListeners() => Clear();
        internal abstract void Clear();
        public int GetPersistentEventCount() => 0;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
        internal override void Clear() => calls.Clear();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
        internal override void Clear() => calls.Clear();
    }
}

namespace UnityEngine.UI { internal static class Namespace { } }
namespace UnityEngine.Networking { internal static class Namespace { } }
