/*
 * Weekly activity popup. Every frame it refreshes the remaining activity count, the maximum count
 * and the gold for the local player. It also shows the description key of any hovered slot. Each
 * activity button leads to its athlete-selection window through OpenNext, which blocks the move
 * with a warning modal when no activities remain.
 */
using UnityEngine;
using Samoyed.UI;
using System.Collections.Generic;
using Text = UnityEngine.UI.Text;

public class WeeklyPanel : Ver2.PopupWindow
{
    public I18nLabel Desc;
    public I18nLabel State;

    public List<ActivitySlot> Slots;
    public StreamingAthleteSelect Streaming;
    public SpecialAthleteSelect Special;
    public MentalAthleteSelect Mental;

    public Text Gold;

    protected override void OpenInternal()
    {
        // The description starts empty until a slot is hovered.
        Desc.text = "";
        UpdateState();
    }

	public void OpenStreaming()
    {
        OpenNext(Streaming);
    }

    public void OpenSpecial()
    {
        OpenNext(Special);
    }

    public void OpenMental()
    {
        OpenNext(Mental);
    }

    void OpenNext(Ver2.PopupWindow next)
    {
		// Reads the data of the local player's index, not index 0.
		if (Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).RemainActivity == 0)
        {
            Modal.Init("weekly.warn_count", null, "common.close", null);
            return;
        }

        // This popup leaves the focus stack before the next window opens on it.
        FocusStack.Pop();
        next.Open();
    }

    void UpdateState()
    {
        var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);
        // Fills the state label's remain and count parameters, as in 3 of 5.
        State.SetBuildParam(new()
            {
                { "remain", $"{today.RemainActivity}" },
                { "count", $"{today.Facility.MaxActivity}" },
            });
        Gold.text = $"{today.Gold}";
    }

    public void Update()
    {
        UpdateState();

        foreach (var slot in Slots)
        {
            var hover = slot.GetComponent<UIHover>();
            if (hover.IsHover) {
                // Slot descriptions are passed as I18n keys; the label resolves them.
                Desc.text = slot.DescKey;
            }
        }
    }
}
