using System;
using UnityEngine;

/// <summary>A weekly activity's button; its description (an i18n key) shows while it is hovered.</summary>
public class ActivitySlot : MonoBehaviour
{
    public string DescKey;
}

/// <summary>
/// A weekly activity's popup: it lists the player's athletes and spends one of the week's
/// activities on the one chosen.
/// </summary>
public abstract class ActivityAthleteSelect : Ver2.PopupWindow
{
    public Transform Container;
    public GameObject SlotPrefab;

    protected override void OpenInternal()
    {
        throw new NotImplementedException();
    }

    /// <summary>Runs the activity for the athlete.</summary>
    public abstract void Select(Athlete athlete);
}

/// <summary>An athlete streams: fans and gold, at the cost of condition.</summary>
public class StreamingAthleteSelect : ActivityAthleteSelect
{
    public override void Select(Athlete athlete)
    {
        throw new NotImplementedException();
    }
}

/// <summary>An athlete takes special training: stat growth.</summary>
public class SpecialAthleteSelect : ActivityAthleteSelect
{
    public override void Select(Athlete athlete)
    {
        throw new NotImplementedException();
    }
}

/// <summary>An athlete gets mental care: condition comes back.</summary>
public class MentalAthleteSelect : ActivityAthleteSelect
{
    public override void Select(Athlete athlete)
    {
        throw new NotImplementedException();
    }
}
