/*
 * Each frame, shows the child named Selector while Selected holds and the child named Focused
 * while the focus flag is set. Selected is true when the Select flag is set or
 * InputHandler.Focused is this object, unless an attached Selectable is not interactable. With
 * Recursive set, both states are pushed into every active descendant SelectIndicator, which
 * applies them and passes them on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectIndicator : MonoBehaviour
{
    private bool IsFocus = false;
    private bool IsSelected = false;

    public bool Recursive = true;
    GameObject Selector {
        get {
        var t = transform.Find("Selector");
            return t ? t.gameObject : null;
        }
    }

    GameObject Focused
    {
        get
        {
            var t = transform.Find("Focused");
            return t ? t.gameObject : null;
        }
    }

    public void Select(bool isSelected)
    {
        IsSelected = isSelected;
        UpdateState();
    }

    public void Focus(bool isFocus)
    {
        IsFocus = isFocus;
        UpdateState();
    }

    public bool Selected
    {
        get
        {
            var selectable = GetComponent<Selectable>();
            if (selectable && !selectable.IsInteractable())
                return false;
            return IsSelected || InputHandler.Focused == gameObject;
        }
    }

    void UpdateState()
    {
        if (Selector)
        {
            Selector.SetActive(Selected);
        }

        if (Focused)
        {
            Focused.SetActive(IsFocus);
        }

        if (!Recursive)
            return;

        foreach (var i in GetComponentsInChildren<SelectIndicator>())
        {
            if (i == this)
                continue;

            // A child's own flags are overwritten every frame by this parent's state.
            i.Select(Selected);
            i.Focus(IsFocus);
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateState();
    }
}
