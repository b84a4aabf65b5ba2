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

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        protected bool hasSelection { get; private set; }

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Every enabled CanvasGroup from here up to the root is checked, whereas Unity stops
            // climbing at a group that has ignoreParentGroups set.
            for (var t = transform; t is not null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any pointer button selects the object in this stub, whereas Unity reacts only to the
            // left button.
            if (IsInteractable() && navigation.mode != Navigation.Mode.None) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button fires onClick in this stub, whereas Unity's Button ignores every
            // button but the left one.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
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
            // The value is only stored, so no content moves, unlike Unity, where setting it
            // scrolls the content to that position.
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
