/*
 * Edits the current team's match strategy in three categories: timing, combo and distance. Init
 * pushes focus, unlocks or locks the combo and distance groups and the apply slots according to
 * today's facility, then replays the stored choices through the setters. Each setter refuses to
 * turn on a further category once ApplyedCount has reached the facility's MaxStrategy. Otherwise
 * it stores the value, moves the hover highlight and calls RenderApply. RenderApply lists the
 * active strategies in slots, sends the strategy to the server when running as a client, and shows
 * the used/max count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Samoyed.UI;

public class StrategyPanel : MonoBehaviour
{
    public MatchHandler Handler;
    public InputHandler Input;
    [System.NonSerialized]
    TeamInfo Team;

    public List<UIHover> Timings;
    public List<UIHover> Combos;
    public List<UIHover> Distances;
    public GameObject ComboContainer;
    public GameObject ComboLock;
    public GameObject DistanceContainer;
    public GameObject DistanceLock;
    public List<I18nLabel> ApplyLabels;
    public List<GameObject> ApplyLocks;
    public Text State;

    void Start()
    {
        // The bindings are made once at Start for input slot 0: Y closes the panel and X clears
        // all three categories.
        Input.BindButton(ButtonType.Y, 0, Back);
        Input.BindButton(ButtonType.X, 0, ResetStrategy);
    }

    public void Init(TeamInfo team)
    {
        FocusStack.Push(GetComponent<CanvasGroup>(), true);
        Team = team;
        // The facility unlocks come from the local player's TodayData, looked up by
        // NetworkHandler.PlayerIndex.
        ComboContainer.SetActive(Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.CanUseComboStrategy);
        ComboLock.SetActive(!Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.CanUseComboStrategy);
        DistanceContainer.SetActive(Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.CanUseDistanceStrategy);
        DistanceLock.SetActive(!Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.CanUseDistanceStrategy);
        // Slots below MaxStrategy show a label and the rest show a lock, so with a max of 2 and
        // three slots, slot 2 is locked; ApplyLocks needs at least as many entries as ApplyLabels.
        for (int i = 0; i < ApplyLabels.Count; i++)
        {
            ApplyLabels[i].gameObject.SetActive(i < Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.MaxStrategy);
            ApplyLocks[i].gameObject.SetActive(i >= Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.MaxStrategy);
        }
        // Replaying the stored values passes the limit check, because that check only blocks a
        // category whose current value is None, and it refreshes the highlights and labels.
        SetTiming((int)Team.Strategy.Timing);
        SetCombo((int)Team.Strategy.Combo);
        SetDistance((int)Team.Strategy.Distance);
        GetComponent<UIElement>().TriggerFocus();
    }

    public void ResetStrategy()
    {
        SetTiming(0);
        SetCombo(0);
        SetDistance(0);
    }

    public void Back()
    {
        FocusStack.Pop(true);
    }

    /// <summary>
    /// Counts the categories not set to None, giving 0 to 3; the setters compare this with
    /// MaxStrategy.
    /// </summary>
    int ApplyedCount
    {
        get
        {
            int res = 0;
            if (Team.Strategy.Timing != StrategyUltTiming.None)
                res++;
            if (Team.Strategy.Combo != StrategyUltCombo.None)
                res++;
            if (Team.Strategy.Distance != StrategyAllyDistance.None)
                res++;
            return res;
        }
    }

    void RenderApply()
    {
        // Only a client sends its strategy to the server; host and offline play just update the
        // shared TeamInfo.
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
            NetworkHandler.Instance.SendToServer(new SetStrategyPacket
            {
                Team = NetworkHandler.PlayerIndex,
                Strategy = Team.Strategy
            });

        // Active categories fill the slots in a fixed order with no gaps: with only combo and
        // distance set, slot 0 shows combo, slot 1 shows distance, and the remaining slots up to
        // max show the empty key.
        int i = 0;

        var strategy = Team.Strategy;
        if (strategy.Timing != StrategyUltTiming.None)
        {
            ApplyLabels[i].text = StrategyKeys.Applyed(strategy.Timing);
            i++;
        }
        if (strategy.Combo != StrategyUltCombo.None)
        {
            ApplyLabels[i].text = StrategyKeys.Applyed(strategy.Combo);
            i++;
        }
        if (strategy.Distance != StrategyAllyDistance.None)
        {
            ApplyLabels[i].text = StrategyKeys.Applyed(strategy.Distance);
            i++;
        }
        int max = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.MaxStrategy;
        // Assumes ApplyLabels has at least MaxStrategy entries.
        for (; i < max; i++)
        {
            ApplyLabels[i].text = "stadium.strategy.null";
        }

        State.text = $"({ApplyedCount}/{max})";
    }

    public void SetTiming(int timing)
    {
        int max = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.MaxStrategy;
        // Only switching a category from None to active is refused at the limit; changing or
        // clearing an active one always goes through. With max 2 and timing and combo set,
        // SetDistance(1) returns early but SetTiming(2) applies.
        if (timing != 0 && Team.Strategy.Timing == StrategyUltTiming.None && ApplyedCount == max)
            return;
        Team.Strategy.Timing = (StrategyUltTiming)timing;
        for (int i = 0; i < Timings.Count; i++)
        {
            // The highlight index equals the enum value, so the Timings list must follow the
            // enum's order; the same holds for Combos and Distances.
            Timings[i].Focused = timing == i;
        }
        RenderApply();
    }

    public void SetCombo(int combo)
    {
        int max = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.MaxStrategy;
        if (combo != 0 && Team.Strategy.Combo == StrategyUltCombo.None && ApplyedCount == max)
            return;
        Team.Strategy.Combo = (StrategyUltCombo)combo;
        for (int i = 0; i < Combos.Count; i++)
        {
            Combos[i].Focused = combo == i;
        }
        RenderApply();
    }

    public void SetDistance(int distance)
    {
        int max = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.MaxStrategy;
        if (distance != 0 && Team.Strategy.Distance == StrategyAllyDistance.None && ApplyedCount == max)
            return;
        Team.Strategy.Distance = (StrategyAllyDistance)distance;
        for (int i = 0; i < Distances.Count; i++)
        {
            Distances[i].Focused = distance == i;
        }
        RenderApply();
    }
}
