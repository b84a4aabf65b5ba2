// Stand-in for Unity's UnityEngine.Object: identity, names, Unity's "destroyed equals null" rule,
// Destroy/Instantiate/DontDestroyOnLoad and the FindObject* queries, over the headless engine in Engine.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_Id = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public string name
        {
            get => this is Component c ? c.gameObject?.m_OwnName ?? "" : m_Name;
            set { if (this is Component c) c.gameObject.m_OwnName = value; else m_Name = value; }
        }
        internal string m_OwnName { get => m_Name; set => m_Name = value ?? ""; }

        public override int GetHashCode() => m_Id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool Alive(Object o) => o is not null && !o.m_Destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj)) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A child object is not rejected: its root's scene is changed silently, whereas Unity
            // applies DontDestroyOnLoad only to root objects and logs a warning for others.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.Objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.m_Components) if (c is T t && c) found.Add(t);
            }
            return found.ToArray();
        }
    }
}
