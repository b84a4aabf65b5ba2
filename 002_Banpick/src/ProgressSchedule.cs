using System;
using System.Collections;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The overlay shown while a day runs: the date and a bar that follows the progress until it is
/// full, then the day is moved on.
/// </summary>
public class ProgressSchedule : MonoBehaviour
{
    public RectTransform Bar;
    public RectTransform BarBack;
    public Text Date;

    public void Open()
    {
        FocusStack.Push(GetComponent<CanvasGroup>(), true);
    }

    public void Close()
    {
        if (FocusStack.Top == GetComponent<CanvasGroup>()) FocusStack.Pop();
    }

    /// <summary>Shows the date and follows progress() (0 to 1) until it reaches 1.</summary>
    public IEnumerator RunRoutine(Func<float> progress, SeasonTime time)
    {
        throw new NotImplementedException();
    }
}
