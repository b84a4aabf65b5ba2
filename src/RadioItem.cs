/*
 * A SelectIndicator that, when clicked through a Button on the same object, asks its parent
 * RadioGroup to focus its Value. Focus and Unfocus toggle the child named Focused, which is looked
 * up once and then cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadioItem : SelectIndicator
{
    private GameObject focused;
    public int Value;
    GameObject Focused
    {
        get
        {
            if (!focused)
            {
                focused = transform.Find("Focused").gameObject;
            }
            return focused;
        }
    }

    void Start()
    {
        var btn = GetComponent<Button>();
        if (btn)
        {
            btn.onClick.AddListener(() =>
            {
                var group = GetComponentInParent<RadioGroup>();
                group.FocusItem(Value);
            });
        }
    }

    public void Focus()
    {
        Focused.SetActive(true);
    }

    public void Unfocus()
    {
        Focused.SetActive(false);
    }
}
