// Stand-in for UnityEngine.SceneManagement, AsyncOperation and UnityEvent: one scene list; scenes hold what code builds in sceneLoaded.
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
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string m_name;
        public string name => m_name;
        public bool IsValid() => m_name != null;
    }

    /// <summary>Scenes hold nothing of their own: loading one destroys the objects not kept by DontDestroyOnLoad
    /// and raises sceneLoaded, where the start builds what the scene would hold.</summary>
    public static class SceneManager
    {
        /// <summary>Stand-in: the build's scene list (the first is loaded at start).</summary>
        public static readonly List<string> scenesInBuild = new List<string> { "bootstrap", "Main" };
        static Scene active;
        static readonly List<(AsyncOperation op, int index)> loading = new List<(AsyncOperation, int)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        internal static bool Loading => loading.Any(l => l.op.allowSceneActivation);

        /// <summary>The first scene takes in what exists already (made before it loads).</summary>
        internal static void LoadFirst() => Load(0, false);

        static int IndexOf(string name)
        {
            int i = scenesInBuild.IndexOf(name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return i;
        }

        /// <summary>As Unity: the load happens at the next frame.</summary>
        public static void LoadScene(string sceneName) { int i = IndexOf(sceneName); if (i >= 0) loading.Add((new AsyncOperation { m_progress = 0.9f }, i)); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int i = IndexOf(sceneName);
            if (i < 0) return null;
            var op = new AsyncOperation();
            loading.Add((op, i));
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
                Load(l.index, true);
                l.op.done = true;
            }
        }

        static void Load(int index, bool unloadOld)
        {
            foreach (var r in Player.Roots.ToArray())
                if (unloadOld && !r.m_dontDestroy) Object.DestroyImmediate(r);
            active = new Scene { m_name = scenesInBuild[index] };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void ResetState() { sceneLoaded = null; loading.Clear(); active = default; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }
}

namespace UnityEngine.UI { internal static class Namespace { } }
namespace UnityEngine.Networking { internal static class Namespace { } }
