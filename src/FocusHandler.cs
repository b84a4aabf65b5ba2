/*
 * Keeps InputHandler.Focused in step with the pointer for an interactable Selectable on this
 * object: pressing or hovering claims focus, and leaving gives it up.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
// Focus를 Global하게하여 Gamepad 조작과의 호환성을 높임.
public class FocusHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        var selectable = GetComponent<Selectable>();
        if (!selectable || !selectable.IsInteractable())
            return;

        InputHandler.Focused = gameObject;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var selectable = GetComponent<Selectable>();
        if (!selectable || !selectable.IsInteractable())
            return;

        // Hovering does not take focus away from a ConsoleInputField that holds it while it is
        // being edited.
        if (InputHandler.Focused && InputHandler.Focused.GetComponent<ConsoleInputField>()
            && InputHandler.Focused.GetComponent<ConsoleInputField>().isFocused)
            return;

        InputHandler.Focused = gameObject;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Only the current holder clears focus, and not while its own input field is being edited.
        if (InputHandler.Focused != gameObject) return;

        var selectable = GetComponent<Selectable>();
        if (!selectable || !selectable.IsInteractable())
            return;

        var input = GetComponent<ConsoleInputField>();
        if (input && input.isFocused) return;
        InputHandler.Focused = null;
    }
}
