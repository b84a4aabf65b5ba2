using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Highlights a button: IsHover while the pointer is over it or it holds the input focus, and
/// the Highlight shows while hovered or while Focused (the chosen option) is set.
/// </summary>
public class UIHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public GameObject Highlight;
	public GameObject FocusMark;
	public bool Focused;

	bool Pointer;

	public bool IsHover => Pointer || InputHandler.Focused == gameObject;

	public void OnPointerEnter(PointerEventData eventData) {
		Pointer = true;
	}

	public void OnPointerExit(PointerEventData eventData) {
		Pointer = false;
	}

	void OnDisable() {
		Pointer = false;
	}

	void Update() {
		if (Highlight) Highlight.SetActive(IsHover);
		if (FocusMark) FocusMark.SetActive(Focused);
	}
}
