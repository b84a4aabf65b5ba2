/*
 * Coordinates the RadioItem components below a RadioGroup. FocusItem shows the focus marker only
 * on items with the given value and raises OnChangeFocus. SelectItem and NowSelected map values to
 * and from the EventSystem's current selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class RadioFocusEvent : UnityEvent<int> { }

public class RadioGroup : MonoBehaviour
{
    public void ResetAll()
    {
        foreach (var item in GetComponentsInChildren<RadioItem>())
        {
            item.Unfocus();
        }
    }

    public int NowSelected
    {
        get
        {
            foreach (var item in GetComponentsInChildren<RadioItem>())
            {
                if (EventSystem.current.currentSelectedGameObject == item.gameObject)
                    return item.Value;
            }

            // Returns -1 when no item is the current selection.
            return -1;
        }
    }

    public void SelectItem(int value)
    {
        foreach (var item in GetComponentsInChildren<RadioItem>())
        {
            if (item.Value == value)
                EventSystem.current.SetSelectedGameObject(item.gameObject);
        }
    }

    public void FocusItem(int value)
    {
        foreach (var item in GetComponentsInChildren<RadioItem>())
        {
            if (item.Value == value)
                item.Focus();
            else
                item.Unfocus();
        }

        OnChangeFocus.Invoke(value);
    }

    public RadioFocusEvent OnChangeFocus;
}
