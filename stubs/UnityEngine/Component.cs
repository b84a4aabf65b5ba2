// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour: component queries forwarded
// to the GameObject, `enabled` with OnEnable/OnDisable, and coroutines run by the headless engine.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GO;
        public GameObject gameObject => m_GO;
        public Transform transform => m_GO?.transform;

        public T GetComponent<T>() => m_GO.GetComponent<T>();
        public Component GetComponent(Type type) => m_GO.GetComponent(type);
        public T[] GetComponents<T>() => m_GO.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GO.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GO.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GO.GetComponentInParent<T>(includeInactive);
        public void SendMessage(string methodName) => m_GO.SendMessage(methodName);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GO.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.m_Awoken && !m_Destroyed && gameObject.activeInHierarchy)
                {
                    if (value) Engine.Enable(mb); else Engine.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GO && m_GO.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_StartQueued, m_Pending;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_Root == routine);
    }
}
