/*
 * A Selectable with a toggled editing mode. Focus swaps the selected colour for FocusedColor and
 * turns navigation off, so Move events stop changing the selection, and Navigate turns left and
 * right moves into OnLeftSelect and OnRightSelect messages. Defocus restores the colour and
 * navigation saved in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LRSelector : Selectable
{
    private bool isFocused = false;
    private Navigation nav;
    private Navigation off;

    private Color selectedColor;

    public Color FocusedColor;

    protected override void Start()
    {
        base.Start();
        // The original navigation and selected colour are captured once here for Defocus to
        // restore.
        nav = navigation;

        selectedColor = colors.selectedColor;

        off = new Navigation();
        off.mode = Navigation.Mode.None;
    }

    public void Toggle(BaseEventData e)
    {
        if (isFocused)
        {
            Defocus(e);
        }
        else
        {
            Focus(e);
        }
    }

    public void Focus(BaseEventData e)
    {
        if (isFocused) return;

        isFocused = true;
        var colorBlock = colors;
        colorBlock.selectedColor = FocusedColor;
        colors = colorBlock;
        navigation = off;
    }

    public void Defocus(BaseEventData e)
    {
        if (!isFocused) return;

        var colorBlock = colors;
        colorBlock.selectedColor = selectedColor;
        colors = colorBlock;
        
        isFocused = false;
        navigation = nav;
    }

    public void Navigate(BaseEventData e)
    {
        if (!isFocused) return;

        if (e is AxisEventData axis)
        {
            if (axis.moveDir == MoveDirection.Left)
            {
                Left();
            }
            if (axis.moveDir == MoveDirection.Right)
            {
                Right();
            }
        }
    }

    public void Left()
    {
        // SendMessage reaches every component on this GameObject that has a method with this name,
        // such as LRIntSelector.
        SendMessage("OnLeftSelect");
    }

    public void Right()
    {
        SendMessage("OnRightSelect");
    }
}
