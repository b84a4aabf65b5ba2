// Stand-in for the Unity player's native core: the object registry, the MonoBehaviour life cycle
// (messages found by name through reflection, on the class and its bases, whatever their access),
// coroutines on the simulated clock, delayed destruction, Instantiate's copy, and the frame loop.
//
// Rules kept from Unity:
// - Awake runs the first time a behaviour's object is active in the hierarchy; OnEnable follows at
//   once when the behaviour is enabled; Start runs once at the start of the next frame, before its
//   first Update. OnDestroy runs only for behaviours whose Awake ran.
// - While a scene is being built (SceneManager.SceneBuilder) or a hierarchy copied (Instantiate),
//   Awake/OnEnable wait: every object and component is created first, then each component, in
//   creation order, gets Awake then OnEnable if its object is active in the hierarchy.
// - A coroutine stops when its object is deactivated or destroyed, not when `enabled` goes false.
// - Exceptions in messages and coroutines are logged (Debug.LogException) and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static int FrameCount { get; private set; }
        internal static bool InFrame;

        public static void Frame()
        {
            InFrame = true;
            try
            {
                FrameCount++;
                Time.Advance();
                Input.BeginFrame();
                SceneManager.ProcessPending();
                foreach (var op in Engine.Ops.ToArray())
                    if (FrameCount >= op.m_Frame) op.Tick();
                Engine.Ops.RemoveAll(o => o.isDone);
                Engine.RunStarts();
                // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
                // times per frame, depending on the fixed timestep.
                Engine.Broadcast("FixedUpdate");
                Physics2DStep.Step();
                Engine.Broadcast("Update");
                Engine.ResumeCoroutines(false);
                Engine.Broadcast("LateUpdate");
                Engine.ResumeCoroutines(true);
                // Objects passed to Destroy are removed only here, after the end-of-frame
                // coroutines have resumed, so those coroutines still see them. Unity destroys them
                // after the Update loop and before rendering, which comes before end-of-frame
                // coroutines.
                Engine.ProcessDestroys();
                SceneManager.ProcessPending();
                Engine.Behaviours.RemoveAll(b => b.m_Destroyed);
            }
            finally { InFrame = false; }
        }

        // Host-facing: makes a root object a prefab asset. It leaves every scene (scene loads keep it),
        // runs no messages and is found by no query, as if inactive; Instantiate makes live copies.
        public static void MakePrefab(GameObject go)
        {
            if (go.transform.parent is not null) throw new ArgumentException("A prefab must be a root object.");
            bool was = go.activeInHierarchy;
            go.m_IsPrefab = true;
            go.m_Scene = default;
            if (was) Engine.HierarchyActiveChanged(go, false);
        }

        // Frames until the application quits, at most `frames`.
        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !Application.HasQuit; i++) Frame();
        }

        public static void Reset()
        {
            foreach (var go in Engine.Objects.ToArray())
                if (go && go.transform.parent is null) Engine.DestroyNow(go);
            Engine.Objects.Clear();
            Engine.Behaviours.Clear();
            Engine.Routines.Clear();
            Engine.Ops.Clear();
            Engine.Destroys.Clear();
            Engine.Starts.Clear();
            Engine.PendingAwake.Clear();
            FrameCount = 0;
            Time.Reset();
            Input.Reset();
            Physics2DStep.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Application.HasQuit = false;
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> Ops = new List<AsyncOperation>();
        internal static readonly List<(Object obj, double due)> Destroys = new List<(Object, double)>();
        internal static readonly Queue<MonoBehaviour> Starts = new Queue<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> PendingAwake = new List<MonoBehaviour>();
        static int s_Suspend;

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> s_Msgs = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Msg(Type type, string name)
        {
            if (s_Msgs.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, All, null, Type.EmptyTypes, null);
            return s_Msgs[(type, name)] = m;
        }

        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(All))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 && value == null) return m;
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            return null;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        static object Send(MonoBehaviour b, string name)
        {
            var m = Msg(b.GetType(), name);
            return m == null ? null : Call(b, m, null);
        }

        internal static void Broadcast(string name)
        {
            foreach (var b in Behaviours.ToArray())
                if (b.m_Started && b.m_Enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy) Send(b, name);
        }

        internal static void SendAll(string name)
        {
            foreach (var b in Behaviours.ToArray())
                if (b.m_Awoken && !b.m_Destroyed && b.gameObject.activeInHierarchy) Send(b, name);
        }

        // ---- life cycle ----
        internal static void Suspend() => s_Suspend++;
        internal static void Resume()
        {
            if (--s_Suspend > 0) return;
            while (PendingAwake.Count > 0)
            {
                var list = PendingAwake.ToArray();
                PendingAwake.Clear();
                foreach (var b in list) b.m_Pending = false;
                foreach (var b in list) Activate(b);
            }
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Behaviours.Add(mb);
                if (s_Suspend > 0) { mb.m_Pending = true; PendingAwake.Add(mb); return; }
            }
            Activate(c);
        }

        static void Activate(Component c)
        {
            if (c is not MonoBehaviour mb || mb.m_Destroyed || mb.m_Pending || !mb.gameObject.activeInHierarchy) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; Send(mb, "Awake"); }
            if (mb.m_Enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; Starts.Enqueue(mb); }
            Send(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb) => Send(mb, "OnDisable");

        internal static void RunStarts()
        {
            while (Starts.Count > 0)
            {
                var b = Starts.Dequeue();
                b.m_StartQueued = false;
                if (b.m_Destroyed || b.m_Started || !b.m_Enabled || !b.gameObject.activeInHierarchy) continue;
                b.m_Started = true;
                if (Send(b, "Start") is IEnumerator e) StartCoroutine(b, e);
            }
        }

        static void Collect(GameObject go, List<GameObject> into, bool activeOnly)
        {
            into.Add(go);
            foreach (var ch in go.transform.m_Children)
                if (!activeOnly || ch.gameObject.m_Active) Collect(ch.gameObject, into, activeOnly);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            var nodes = new List<GameObject>();
            Collect(go, nodes, true);
            foreach (var g in nodes)
                foreach (var c in g.m_Components.ToArray())
                {
                    if (nowActive) Activate(c);
                    else if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        StopCoroutines(mb, _ => true);
                        if (mb.m_Awoken && mb.m_Enabled) Disable(mb);
                    }
                }
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object obj, float t) => Destroys.Add((obj, Time.s_Time + Math.Max(0, t)));

        internal static void ProcessDestroys()
        {
            var due = Destroys.FindAll(d => Time.s_Time >= d.due);
            Destroys.RemoveAll(d => Time.s_Time >= d.due);
            foreach (var d in due) if (!d.obj.m_Destroyed) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var nodes = new List<GameObject>();
                    if (go.activeInHierarchy) Collect(go, nodes, true);
                    foreach (var b in nodes.SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToArray())
                        if (b.m_Awoken && b.m_Enabled && !b.m_Destroyed) Disable(b);
                    nodes.Clear();
                    Collect(go, nodes, false);
                    foreach (var b in nodes.SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToArray())
                    {
                        StopCoroutines(b, _ => true);
                        if (b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy");
                    }
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    var gone = new HashSet<GameObject>(nodes, ReferenceEqualityComparer.Instance);
                    Objects.RemoveAll(gone.Contains);
                    foreach (var g in nodes)
                    {
                        g.m_Destroyed = true;
                        foreach (var c in g.m_Components) c.m_Destroyed = true;
                    }
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.m_Awoken && mb.m_Enabled && mb.gameObject.activeInHierarchy) Disable(mb);
                        StopCoroutines(mb, _ => true);
                        if (mb.m_Awoken) Send(mb, "OnDestroy");
                    }
                    c.gameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        internal static RectTransform MakeRect(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform r) return r;
            var rt = new RectTransform { m_GO = go, localPosition = old.localPosition, localScale = old.localScale };
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent is not null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children = old.m_Children;
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            go.m_Components[0] = rt;
            old.m_Destroyed = true;
            return rt;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Suspend();
            try
            {
                var pairs = new List<(Component, Component)>();
                var root = CloneNode(src, map, pairs);
                root.m_OwnName = src.name + "(Clone)";
                foreach (var (a, b) in pairs) CopyFields(a, b, map, 0);
                if (parent) root.transform.SetParent(parent, false);
                return original is GameObject ? root : (Object)map[original];
            }
            finally { Resume(); }
        }

        static GameObject CloneNode(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.m_Active = src.m_Active;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src.m_Components.Skip(1).ToArray())
            {
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.m_GO = go;
                go.m_Components.Add(d);
                map[c] = d;
                pairs.Add((c, d));
                Added(d);
            }
            foreach (var ch in src.transform.m_Children.ToArray())
            {
                var cg = CloneNode(ch.gameObject, map, pairs);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

        static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType, true);

        static bool SerializableType(Type t, bool allowList)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (allowList && t.IsArray && t.GetArrayRank() == 1) return SerializableType(t.GetElementType(), false);
            if (allowList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0], false);
            if (t.IsValueType && IsEngine(t)) return true;
            return t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(MonoBehaviour)) continue;
                foreach (var f in t.GetFields(All))
                {
                    if (t == typeof(Transform) && (f.Name == nameof(Transform.m_Parent) || f.Name == nameof(Transform.m_Children))) continue;
                    if (IsEngine(t) || Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                // A boxed struct is returned as it is, so a reference-type field inside a
                // serializable struct, such as a List, stays shared between the original and the
                // clone. Unity serializes struct fields by value.
                case string or ValueType or Delegate: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
            }
            var t = v.GetType();
            // Past this nesting depth, a serializable object is returned by reference, so the
            // clone shares it with the original. Unity copies nested serializable class instances
            // by value and never shares them between copies.
            if (depth > 8) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, map, depth));
                return list;
            }
            if (!t.IsSerializable || (t.Namespace ?? "").StartsWith("System")) return v;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine routine is null"); return null; }
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            Routines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in Routines.ToArray())
                if (!c.m_Done && ReferenceEquals(c.m_Owner, owner) && which(c)) c.Stop();
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                    continue;
                }
                var y = top.Current;
                co.m_Frame = EngineLoop.FrameCount + 1;
                co.m_Ready = null;
                co.m_EndOfFrame = false;
                switch (y)
                {
                    case IEnumerator e: co.m_Stack.Push(e); continue;
                    case WaitForEndOfFrame:
                        co.m_EndOfFrame = true;
                        if (EngineLoop.InFrame) co.m_Frame = EngineLoop.FrameCount;
                        break;
                    case WaitForSeconds w:
                        var until = Time.s_Time + w.m_Seconds;
                        co.m_Ready = () => Time.s_Time >= until;
                        break;
                    case Coroutine c: co.m_Ready = () => c.m_Done; break;
                    case AsyncOperation op: co.m_Ready = () => op.isDone; break;
                }
                return;
            }
        }

        internal static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in Routines.ToArray())
            {
                if (co.m_Done || co.m_EndOfFrame != endOfFrame || EngineLoop.FrameCount < co.m_Frame) continue;
                if (co.m_Ready != null)
                {
                    bool ready;
                    try { ready = co.m_Ready(); }
                    catch (Exception e) { Debug.LogException(e); co.Stop(); continue; }
                    if (!ready) continue;
                }
                Step(co);
            }
            Routines.RemoveAll(c => c.m_Done);
        }
    }
}
