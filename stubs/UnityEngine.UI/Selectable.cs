// Stand-in for uGUI's interactive controls: Selectable (interactable, also off under a CanvasGroup that
// blocks interaction; selection through the EventSystem), Button, Toggle, Scrollbar, ScrollRect,
// CanvasScaler, LayoutRebuilder and the value structs ColorBlock, Navigation, SpriteState.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color selectedColor { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f) };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        protected bool hasSelection { get; private set; }
        protected bool isPointerInside { get; private set; }

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t is not null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Scrollbar : Selectable
    {
        float m_Value;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        float m_Vertical;
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public float verticalNormalizedPosition
        {
            get => verticalScrollbar ? verticalScrollbar.value : m_Vertical;
            set { m_Vertical = Mathf.Clamp01(value); if (verticalScrollbar) verticalScrollbar.value = value; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class LayoutRebuilder
    {
        // No layout engine: sizes stay as they were set.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
