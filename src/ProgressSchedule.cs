using System;
using System.Collections;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The overlay shown while a day runs: the date and a bar that follows the progress until it is
/// full; meanwhile the fixtures left up to today (other teams') are played, then the day is moved
/// on and the career saved.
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

    /// <summary>
    /// Shows the date and follows progress() (0 to 1) until it reaches 1, while the unplayed
    /// fixtures of other teams up to the day are played in the background (GameRunner.RunOthers).
    /// </summary>
    public IEnumerator RunRoutine(Func<float> progress, SeasonTime time)
    {
        Date.text = $"{time.Season}.{time.Month}.{time.Week}";
        var team = Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex);
        var work = BackWorker.RunInBackground(() => GameRunner.RunOthers(team));
        bool running = true;
        float value = 0;
        while (running || value < 1)
        {
            running = work.MoveNext();
            value = Mathf.Clamp01(progress());
            Bar.sizeDelta = new Vector2(BarBack.sizeDelta.x * value, Bar.sizeDelta.y);
            yield return null;
        }
        TodayData.ToNext(new UnityRandom());
        Store.Global.SaveFile();
    }
}
