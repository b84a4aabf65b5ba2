// Stand-in for uGUI's UnityEngine.EventSystems: UIBehaviour, the EventSystem (selection, with
// OnSelect/OnDeselect sent to the handlers; OnUpdateSelected sent to the selected object each frame),
// the event data types and the handler interfaces. There is no pointer or raycasting: the host calls
// the handlers (e.g. Button.OnPointerClick) itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    /// <summary>
    /// This carries no pointer state. uGUI's PointerEventData holds the position, button, click
    /// count and hit objects, and a handler can read none of these from this one.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;
        bool m_Selecting;

        // The live EventSystem; when there is none, one is made on first use (headless scenes may lack it).
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => !s);
                if (s_Systems.Count == 0) s_Systems.Add(new GameObject("EventSystem").AddComponent<EventSystem>());
                return s_Systems[0];
            }
        }

        protected override void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() => s_Systems.Remove(this);

        public GameObject currentSelectedGameObject => m_Selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_Selecting = true;
            try
            {
                if (selected == m_Selected) return;
                Execute<IDeselectHandler>(m_Selected, h => h.OnDeselect(pointer));
                m_Selected = selected;
                Execute<ISelectHandler>(m_Selected, h => h.OnSelect(pointer));
            }
            finally { m_Selecting = false; }
        }

        void Update()
        {
            // In uGUI an active input module sends OnUpdateSelected. This stub has no input
            // modules, so the EventSystem sends it itself on every frame in which something is
            // selected.
            if (m_Selected) Execute<IUpdateSelectedHandler>(m_Selected, h => h.OnUpdateSelected(new BaseEventData(this)));
        }

        // Sends to the enabled handlers on an active object, as uGUI's ExecuteEvents does.
        internal static void Execute<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            if (!go || !go.activeInHierarchy) return;
            foreach (var h in go.GetComponents<T>())
            {
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
