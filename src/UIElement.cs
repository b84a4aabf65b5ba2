using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum UIState
{
    Normal,
    Hover
}

/// <summary>
/// A focusable piece of UI: hovered while the pointer is over it or it holds the input focus, and
/// able to take the focus for the pad (its FirstFocus, else its first interactable control).
/// </summary>
public class UIElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject FirstFocus;

    bool Pointer;

    public UIState State
    {
        get { return Pointer || InputHandler.Focused == gameObject ? UIState.Hover : UIState.Normal; }
    }

    public void TriggerFocus()
    {
        GameObject target = FirstFocus;
        if (!target || !target.activeInHierarchy)
        {
            var selectable = GetComponentsInChildren<Selectable>().FirstOrDefault(s => s.IsInteractable());
            target = selectable ? selectable.gameObject : gameObject;
        }
        InputHandler.Focused = target;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Pointer = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Pointer = false;
    }

    void OnDisable()
    {
        Pointer = false;
    }
}
