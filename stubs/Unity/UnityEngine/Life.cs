// Stand-in for Unity's native life cycle: AddComponent, activation, messages found by name, Destroy, Instantiate's copy, placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Life
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>An instance method by name, any access, in the type or its bases; argc -1 takes any count, else prefers that count (then 0/1).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (cache.TryGetValue(key, out var m)) return m;
            MethodInfo best = null;
            for (var t = type; t != null && best == null; t = t.BaseType)
            {
                var ms = t.GetMethods(Inst | BindingFlags.DeclaredOnly).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
                best = ms.FirstOrDefault(x => argc < 0 || x.GetParameters().Length == argc)
                    ?? (argc >= 0 ? ms.FirstOrDefault(x => x.GetParameters().Length <= 1) : null);
            }
            return cache[key] = best;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>Calls a life-cycle message (no arguments) if the behaviour has it; IEnumerator ones run as coroutines.</summary>
        internal static void Message(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, 0);
            if (m == null || m.GetParameters().Length != 0) return;
            var r = Call(mb, m, null);
            // Here any message that returns an IEnumerator is started as a coroutine, including
            // Awake and OnEnable, while Unity runs Start as a coroutine but never Awake.
            if (r is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
        }

        internal static bool Has(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, 0);
            return m != null && m.GetParameters().Length == 0;
        }

        /// <summary>SendMessage: every behaviour of the object with the method gets it (0 or 1 argument).</summary>
        internal static bool Send(GameObject go, string name, object value)
        {
            if (Object.IsNull(go) || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.m_destroyed) continue;
                var m = FindMethod(mb.GetType(), name, value == null ? 0 : 1);
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                var r = Call(mb, m, ps.Length == 0 ? null : new[] { value ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) });
                if (r is IEnumerator e && go.activeInHierarchy) mb.StartCoroutine(e);
            }
            // When no behaviour has the method, this stub gives false and logs nothing, while
            // Unity's SendMessage with its default options logs an error that there is no
            // receiver.
            return any;
        }

        internal static Component AddComponent(GameObject go, Type type, bool fill)
        {
            if (Object.IsNull(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type == typeof(Transform)) return go.transform;
            // Only the first type named in each RequireComponent is read here, while Unity's
            // attribute can name up to three types and adds all of them.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponents(rc.m_Type0).Length == 0) AddComponent(go, Placeholders.Concrete(rc.m_Type0) ?? rc.m_Type0, fill);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); c = (Component)RuntimeHelpers.GetUninitializedObject(type); }
            c.m_gameObject = go;
            go.m_components.Add(c);
            Serialization.InitDefaults(c);
            if (c is MonoBehaviour mb)
            {
                mb.m_needsFill = fill;
                if (go.activeInHierarchy) Awaken(mb);
            }
            return c;
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            var go = mb.gameObject;
            if (!mb.m_awoken)
            {
                if (mb.m_needsFill) { mb.m_needsFill = false; Placeholders.Fill(mb); }
                mb.m_awoken = true;
                Message(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_onEnableCalled && !mb.m_destroyed && go.activeInHierarchy)
            {
                mb.m_onEnableCalled = true;
                Message(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var g in go.Descend(false).ToList())
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed && g.activeInHierarchy) Awaken(mb);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var g in go.Descend(true).ToList())
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_onEnableCalled && !g.activeInHierarchy)
                    {
                        mb.m_onEnableCalled = false;
                        Message(mb, "OnDisable");
                    }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.gameObject == null || !mb.gameObject.activeInHierarchy || !mb.m_awoken) return;
            if (mb.m_Enabled && !mb.m_onEnableCalled) { mb.m_onEnableCalled = true; Message(mb, "OnEnable"); }
            else if (!mb.m_Enabled && mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Message(mb, "OnDisable"); }
        }

        /// <summary>Calls Start once, before the first Update, for an enabled behaviour on an active object.</summary>
        internal static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.m_started || !mb.m_awoken || !mb.m_Enabled || mb.m_destroyed || !mb.gameObject.activeInHierarchy) return;
            mb.m_started = true;
            Message(mb, "Start");
        }

        internal static void DestroyGameObject(GameObject g)
        {
            // Here the whole hierarchy counts as destroyed and is detached from its parent or the
            // root list as soon as this returns, while Unity's Object.Destroy only takes effect
            // after the current Update loop.
            if (g.m_destroyed) return;
            var all = g.Descend(true).ToList();
            foreach (var x in all)
                foreach (var c in x.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Message(mb, "OnDisable"); }
            foreach (var x in all)
                foreach (var c in x.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Message(mb, "OnDestroy");
            var p = g.transform.m_parent;
            if (p != null) p.m_children.Remove(g.transform); else Player.Roots.Remove(g);
            foreach (var x in all)
            {
                x.m_destroyed = true;
                foreach (var c in x.m_components) c.m_destroyed = true;
            }
            Player.Timers.RemoveAll(t => t.owner != null && t.owner.m_destroyed);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
            if (c is MonoBehaviour mb)
            {
                if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Message(mb, "OnDisable"); }
                if (mb.m_awoken) Message(mb, "OnDestroy");
            }
            // The component is marked destroyed and removed from its object at once here, while
            // Unity's Object.Destroy waits until after the current Update loop.
            c.m_destroyed = true;
            c.gameObject.m_components.Remove(c);
            Player.Timers.RemoveAll(t => t.owner == c);
        }
    }

    /// <summary>Which fields Unity would serialize, their defaults, and the copy Instantiate makes.</summary>
    internal static class Serialization
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Inst))
                    if (!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) &&
                        (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                        list.Add(f);
            return cache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t == typeof(object)) return false;
            // Jagged arrays and lists of lists pass this check because it recurses on the element
            // type, while Unity does not serialize nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface) return false;
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        /// <summary>As Unity's serializer leaves them: arrays and lists empty, serializable classes made, instead of null.</summary>
        internal static void InitDefaults(object o, int depth = 0)
        {
            // Nesting stops after depth 6 here, while Unity's serializer goes down to a depth of
            // 10.
            if (depth > 6) return;
            foreach (var f in Fields(o.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType || t == typeof(string)) continue;
                try
                {
                    if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType) f.SetValue(o, Activator.CreateInstance(t));
                    else if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && depth < 6)
                    {
                        var v = Activator.CreateInstance(t, true);
                        f.SetValue(o, v);
                        InitDefaults(v, depth + 1);
                    }
                }
                catch (Exception) { }
            }
        }

        internal static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(Copy(x, map, depth));
                    return list;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 6) return v;
            object copy = t.IsValueType ? v : RuntimeHelpers.GetUninitializedObject(t);
            if (!t.IsValueType)
            {
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null) try { copy = ctor.Invoke(null); } catch (Exception) { }
            }
            foreach (var f in Fields(t)) f.SetValue(copy, Copy(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }

    /// <summary>Instantiate: clones a hierarchy with its components; references inside the clone point at the clone.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var o = (Object)Serialization.Copy(original, new Dictionary<Object, Object>(), 0);
                if (ReferenceEquals(o, original)) o = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var root = Build(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                if (from is Transform ft)
                {
                    var tt = (Transform)to;
                    tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
                    continue;
                }
                foreach (var f in Serialization.Fields(from.GetType()))
                    f.SetValue(to, Serialization.Copy(f.GetValue(from), map, 0));
            }
            root.m_activeSelf = false;
            Player.Roots.Add(root);
            if (parent != null) root.transform.SetParent(parent, worldStays);
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            root.SetActive(src.m_activeSelf);
            return original is GameObject ? root : map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, m_placeholder = src.m_placeholder };
            g.m_activeSelf = src.m_activeSelf;
            map[src] = g;
            map[src.transform] = g.transform;
            pairs.Add((src.transform, g.transform));
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component n;
                try { n = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (Exception) { n = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType()); }
                n.m_gameObject = g;
                g.m_components.Add(n);
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform.m_children)
            {
                if (child.m_destroyed) continue;
                var cg = Build(child.gameObject, map, pairs);
                cg.transform.m_parent = g.transform;
                g.transform.m_children.Add(cg.transform);
            }
            return g;
        }
    }

    /// <summary>
    /// Stand-in for a scene's contents. A component added by code gets, for each serialized GameObject or Component
    /// field still null, a child object named after the field (with that component); arrays and lists with a length get
    /// each empty element filled. Placeholder objects make missing children on Transform.Find and add a missing
    /// component on GetComponent / GetComponentInChildren. Clones of placeholders are placeholders.
    /// </summary>
    public static class Placeholders
    {
        const int MaxDepth = 8;
        static readonly List<Component> chain = new List<Component>();
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();

        /// <summary>A new placeholder object under parent (a root when parent is null).</summary>
        public static GameObject Make(string name, Transform parent)
        {
            var g = new GameObject(name) { m_placeholder = true };
            if (parent != null) g.transform.SetParent(parent, false);
            return g;
        }

        /// <summary>Marks an object (and what is later made under it) as a placeholder.</summary>
        public static GameObject Mark(GameObject g) { g.m_placeholder = true; return g; }

        /// <summary>Takes an object out of the scene, as a prefab asset: not active, not listed; Instantiate makes active copies.</summary>
        public static GameObject AsPrefab(GameObject g)
        {
            if (g.activeInHierarchy) Life.Deactivate(g);
            if (g.transform.m_parent != null) { g.transform.m_parent.m_children.Remove(g.transform); g.transform.m_parent = null; }
            Player.Roots.Remove(g);
            g.m_asset = true;
            return g;
        }

        /// <summary>Fills the component's empty GameObject/Component fields (and the empty elements of sized arrays/lists).
        /// A field whose type the component itself, or one being filled above it, has points at that one (a back reference).
        /// The fields named in <paramref name="empty"/> stay empty, as fields left empty in a scene.</summary>
        public static void Fill(Component c, ICollection<string> empty = null)
        {
            int depth = 0;
            for (var t = c.transform; t != null; t = t.m_parent) depth++;
            if (chain.Count >= MaxDepth || depth > 3 * MaxDepth || chain.Contains(c)) return;
            chain.Add(c);
            try
            {
                foreach (var f in Serialization.Fields(c.GetType()))
                {
                    if ((f.DeclaringType.Namespace != null && f.DeclaringType.Namespace.StartsWith("UnityEngine")) || (empty != null && empty.Contains(f.Name))) continue;
                    var ft = f.FieldType;
                    if (IsFillable(ft))
                    {
                        if (f.GetValue(c) as Object == null)
                        {
                            var made = Owner(ft) ?? MakeFor(ft, f.Name, c.transform);
                            if (made != null) f.SetValue(c, made);
                        }
                    }
                    else if (ft.IsArray && IsFillable(ft.GetElementType()) && f.GetValue(c) is Array a)
                    {
                        for (int i = 0; i < a.Length; i++)
                            if (a.GetValue(i) as Object == null) a.SetValue(MakeFor(ft.GetElementType(), f.Name + "[" + i + "]", c.transform), i);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsFillable(ft.GetGenericArguments()[0]) && f.GetValue(c) is IList l)
                    {
                        for (int i = 0; i < l.Count; i++)
                            if (l[i] as Object == null) l[i] = MakeFor(ft.GetGenericArguments()[0], f.Name + "[" + i + "]", c.transform);
                    }
                }
            }
            finally { chain.RemoveAt(chain.Count - 1); }
        }

        static Component Owner(Type t)
        {
            if (!typeof(MonoBehaviour).IsAssignableFrom(t)) return null;
            for (int i = chain.Count - 1; i >= 0; i--)
                if (t.IsInstanceOfType(chain[i])) return chain[i];
            return null;
        }

        static bool IsFillable(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        static object MakeFor(Type t, string name, Transform parent)
        {
            Type ct = t == typeof(GameObject) || t == typeof(Transform) ? t : Concrete(t);
            if (ct == null) return null;
            var g = Make(name, parent);
            if (ct == typeof(GameObject)) return g;
            if (ct == typeof(Transform)) return g.transform;
            return Life.AddComponent(g, ct, true);
        }

        /// <summary>The type itself when it can be made, else its first concrete subclass by full name.</summary>
        internal static Type Concrete(Type t)
        {
            if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
            if (!t.IsAbstract && !t.IsInterface) return t;
            if (concrete.TryGetValue(t, out var c)) return c;
            c = t.Assembly.GetTypes().Where(x => t.IsAssignableFrom(x) && !x.IsAbstract && !x.IsInterface && !x.IsGenericTypeDefinition)
                .OrderBy(x => x.FullName, StringComparer.Ordinal).FirstOrDefault();
            return concrete[t] = c;
        }
    }

    public class MissingReferenceException : Exception { public MissingReferenceException(string m) : base(m) { } }
}
