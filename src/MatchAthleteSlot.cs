using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An athlete's card on a side of the match screen: the athlete, then the champion it plays (the
/// champion's entity ID in the game), and in the game its numbers (Stat, taken from the
/// champion's view every frame; it is there on hidden cards too).
/// Before the game two cards of a side can swap their champions.
/// </summary>
public class MatchAthleteSlot : MonoBehaviour
{
    public I18nLabel Name;
    public Text ChampionName;
    public Image ChampionFace;
    public GameObject Selected;
    public GameObject InGameInfo;
    public AthleteStatView Stat;
    public SwapCard SwapCard;

    public string Champion;
    public int ChampionID = -1;

    Athlete Athlete;
    GameView View;

    public Athlete GetInfo()
    {
        return Athlete;
    }

    public void Init(Athlete athlete)
    {
        Athlete = athlete;
        Champion = null;
        ChampionID = -1;
        Name.text = athlete.Name;
        ChampionName.text = "";
        Selected.SetActive(false);
        InGameInfo.SetActive(false);
        SwapCard.Init(athlete);
    }

    /// <summary>The athlete plays the champion, entity id of the view's game.</summary>
    public void InitInfo(GameView view, int id, string champion)
    {
        View = view;
        ChampionID = id;
        Champion = champion;
        ChampionName.text = champion;
        var info = view.Config.GetEntityViewInfo(champion);
        if (info != null) ChampionFace.sprite = info.Face;
    }

    /// <summary>Switches the card to the game: the athlete's score is shown from now on.</summary>
    public void InitMatch()
    {
        Stat.Init(new AthleteGameStat { Champion = Champion });
        Selected.SetActive(false);
        InGameInfo.SetActive(true);
    }

    public void Select()
    {
        Selected.SetActive(true);
    }

    public void Deselect()
    {
        Selected.SetActive(false);
    }

    /// <summary>Swaps the champions of this card and the other (the server decides in a network game).</summary>
    public void Swap(MatchAthleteSlot other)
    {
        if (NetworkHandler.Instance.State.IsInGame())
            NetworkHandler.Instance.SendToServer(new RequestAthleteSwapPacket { From = Athlete.ID, To = other.Athlete.ID });
        else
            View.RunSwap(this, other);
    }

    void Update()
    {
        var view = View && Champion != null ? View.GetChampionView(Champion) : null;
        if (InGameInfo.activeSelf && view) Stat.Init(view.Stat);
    }
}

/// <summary>An athlete's numbers in the set on its card: kills, deaths, assists and damage.</summary>
public class AthleteStatView : MonoBehaviour
{
    public Text Score;
    public Text Dealing;
    public AthleteGameStat Stat = new AthleteGameStat();

    public void Init(AthleteGameStat stat)
    {
        Stat = stat;
        Score.text = $"{stat.Kill}/{stat.Death}/{stat.Assist}";
        Dealing.text = $"{stat.Dealing}";
    }
}

/// <summary>The athlete's card shown in the swap phase: name, stats and condition.</summary>
public class SwapCard : MonoBehaviour
{
    public I18nLabel Name;
    public Text Attack;
    public Text Defence;
    public Text Condition;

    Athlete Athlete;

    public void Init(Athlete athlete)
    {
        Athlete = athlete;
    }

    // A card of a slot the match leaves empty (fewer athletes a side) shows nothing.
    public void View()
    {
        if (Athlete == null) return;
        gameObject.SetActive(true);
        Name.text = Athlete.Name;
        Attack.text = $"{Athlete.Attack}";
        Defence.text = $"{Athlete.Defence}";
        Condition.text = $"{Athlete.Condition}";
    }
}
