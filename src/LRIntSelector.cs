/*
 * Steps an integer between Min and Max on OnLeftSelect and OnRightSelect, wrapping at either end,
 * and shows it in an optional Label.
 */
using UnityEngine;
using UnityEngine.UI;

public class LRIntSelector : MonoBehaviour
{
    public int Min;
    public int Max;
    public int Value;

    public Text Label;

    // Start is called before the first frame update
    void Start()
    {
        SetLabelText();
    }

    public void OnLeftSelect()
    {
        Value -= 1;
        if (Value < Min) Value = Max;
        SetLabelText();
    }

    public void OnRightSelect()
    {
        Value += 1;
        // For example, with Min 1 and Max 3, stepping right from 3 gives 1.
        if (Value > Max) Value = Min;
        SetLabelText();
    }

    void SetLabelText()
    {
        if (Label)
        {
            Label.text = Value.ToString();
        }
    }
}
