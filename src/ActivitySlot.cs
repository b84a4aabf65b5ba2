using UnityEngine;
using UnityEngine.UI;

/// <summary>A weekly activity's button; its description (an i18n key) shows while it is hovered.</summary>
public class ActivitySlot : MonoBehaviour
{
    public string DescKey;
}

/// <summary>
/// A weekly activity's popup: it lists the player's athletes (a slot each, made from SlotPrefab
/// with an AthleteInfoSlot and a Button) and spends one of the week's activities on the one chosen.
/// </summary>
public abstract class ActivityAthleteSelect : Ver2.PopupWindow
{
    public Transform Container;
    public GameObject SlotPrefab;

    protected override void OpenInternal()
    {
        ObjectPool.ClearChild(Container);
        var athletes = Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex).Athletes;
        for (int i = 0; i < athletes.Count; i++)
        {
            var slot = Instantiate(SlotPrefab);
            slot.transform.SetParent(Container, false);
            slot.GetComponent<AthleteInfoSlot>().Init(athletes[i]);
            int index = i;
            slot.GetComponent<Button>().onClick.AddListener(() => Choose(index));
        }
        base.OpenInternal();
    }

    /// <summary>A slot's button: the activity for the index-th athlete of the team, then the popup closes.</summary>
    public void Choose(int index)
    {
        Select(Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex).Athletes[index]);
        Close();
    }

    /// <summary>Runs the activity for the athlete.</summary>
    public abstract void Select(Athlete athlete);
}

/// <summary>An athlete streams: fans and gold (the safe, fixed reward); streaming days in a row risk a bad event.</summary>
public class StreamingAthleteSelect : ActivityAthleteSelect
{
    public override void Select(Athlete athlete)
    {
        StreamingHandler.CreateResult(athlete.ID, 100);
    }
}

/// <summary>
/// An athlete takes special training: attack and defence experience for the config's cost, Get
/// points of training or, by chance SuperProb, SuperGet.
/// </summary>
public class SpecialAthleteSelect : ActivityAthleteSelect
{
    public override void Select(Athlete athlete)
    {
        var config = Store.Global.Config;
        var today = Store.Global.Get<TodayData>(athlete.Team.ID);
        if (today.Gold < config.SpecialTraining.StatCost)
        {
            return;
        }
        var rand = new UnityRandom();
        int point = rand.Range(0f, 1f) < config.SpecialTraining.SuperProb ? config.SpecialTraining.SuperGet : config.SpecialTraining.Get;
        int exp = config.Growth.GetTrainingExp(rand, athlete.Age, athlete.Potential, point);
        today.AddGold(-config.SpecialTraining.StatCost);
        athlete.AddAttackExp(exp);
        athlete.AddDefenceExp(exp);
        athlete.PlaySpecialTraining = true;
        today.RemainActivity--;
    }
}

/// <summary>An athlete gets mental care: condition comes back by one step (20 of -50..50).</summary>
public class MentalAthleteSelect : ActivityAthleteSelect
{
    public override void Select(Athlete athlete)
    {
        athlete.AddCondition(20);
        Store.Global.Get<TodayData>(athlete.Team.ID).RemainActivity--;
    }
}
