// Stand-in for UnityEngine.GameObject: name, tag, active state, transform and components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_placeholder;   // stands for scene contents: Find/GetComponent make what is asked
        internal bool m_asset;         // a prefab outside the scene: not active, not listed
        internal bool m_dontDestroy;
        string m_goName;
        /// <summary>
        /// Any string is accepted, whereas Unity rejects a tag that is not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene)
        {
            m_goName = name;
            var t = new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
            transform = t;
            if (inScene) Player.Roots.Add(this);
        }

        public override string name { get => m_goName; set => m_goName = value; }
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && m_activeSelf && !m_asset &&
            (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
        public UnityEngine.SceneManagement.Scene scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Life.Activate(this);
            else if (was && !now) Life.Deactivate(this);
        }

        public bool CompareTag(string t) => tag == t;

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Life.AddComponent(this, type, true);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        /// <summary>
        /// Unlike Unity, which only returns components already attached, a placeholder here adds a
        /// concrete component of the asked type when none is found; GetComponentInChildren does the
        /// same.
        /// </summary>
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            if (m_placeholder && typeof(Component).IsAssignableFrom(type))
            {
                var concrete = Placeholders.Concrete(type);
                if (concrete != null) return AddComponent(concrete);
            }
            return null;
        }
        public Component GetComponent(string type) =>
            m_components.FirstOrDefault(c => !c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var found = Descend(includeInactive).SelectMany(g => g.m_components).FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
            if (found == null && m_placeholder && typeof(Component).IsAssignableFrom(type))
            {
                var concrete = Placeholders.Concrete(type);
                if (concrete != null) return AddComponent(concrete);
            }
            return found;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Descend(includeInactive).SelectMany(g => g.m_components).Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Descend(includeInactive).SelectMany(g => g.m_components).Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (var t = transform; t != null; t = t.m_parent)
                if (t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.m_components)
                        if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>This object and its descendants, depth first, parents before children.</summary>
        internal IEnumerable<GameObject> Descend(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in transform.m_children.ToArray())
                foreach (var g in c.gameObject.Descend(includeInactive)) yield return g;
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Life.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in Descend(false).ToList()) any |= Life.Send(g, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        // ---- finding ----
        /// <summary>An active object by name, or by a path "a/b" (from any active object; "/a/b" from a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var g in name.StartsWith("/") ? Player.Roots.ToArray() : Player.AllGameObjects())
            {
                if (g.name != first || !g.activeInHierarchy) continue;
                var t = slash < 0 ? g.transform : g.transform.FindActive(path.Substring(slash + 1));
                if (t != null) return t.gameObject;
            }
            return null;
        }
    }

}
