// Stand-in for Unity's UnityEngine.GameObject: a named node holding components and a Transform,
// active state, tags, component queries, Find*, SendMessage and its scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_IsPrefab;
        internal Scene m_Scene;
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when a tag not defined
        /// in the project's tag list is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            m_OwnName = name;
            m_Scene = SceneManager.CreationScene;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            var tr = rect ? new RectTransform() : new Transform();
            tr.m_GO = this;
            m_Components.Add(tr);
            Engine.Objects.Add(this);
            Engine.Suspend();
            try { foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t); }
            finally { Engine.Resume(); }
        }

        public GameObject gameObject => this;
        public Transform transform => m_Components.Count > 0 ? (Transform)m_Components[0] : null;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => !m_Destroyed && m_Active && (transform.parent is null ? !m_IsPrefab : transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_Active == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) Engine.HierarchyActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return Engine.MakeRect(this);
            if (typeof(Transform).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent: cannot add {type.Name} to {name}");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GO = this;
            m_Components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
        public T[] GetComponents<T>() => m_Components.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray();

        IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform ch in transform.m_Children.ToArray())
                foreach (var g in ch.gameObject.Descendants(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t is not null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        static IEnumerable<GameObject> Live => Engine.Objects.ToArray().Where(g => g.activeInHierarchy);
        public static GameObject Find(string name)
        {
            if (!name.Contains('/')) return Live.FirstOrDefault(g => g.name == name);
            var parts = name.TrimStart('/').Split('/', 2);
            foreach (var g in Live.Where(g => g.name == parts[0] && g.transform.parent is null))
            {
                var t = g.transform.Find(parts[1]);
                if (t && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined simply matches nothing here and gives null, unlike Unity,
        /// which throws when asked for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Live.FirstOrDefault(g => g.tag == tag);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live.Where(g => g.tag == tag).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (var c in m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    var m = Engine.FindMessage(c.GetType(), methodName, value);
                    if (m == null || c.m_Destroyed) continue;
                    received = true;
                    Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
