/*
 * Shows an athlete's per-champion ranking list and lets the right navigation stick scroll it. Init
 * fills the list, pushes the panel's CanvasGroup onto the focus stack and selects the close
 * button. Close pops that group and hides the panel, so the two calls must pair.
 */
using Samoyed.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AthleteStatPanel : AthleteInfoSlot
{
    public InputHandler Input;

    public GameConfig GameConfig;
    public ListView ChampionRank;
    public GameObject ChampionRankPrefab;

    public GameObject CloseButton;

    Vector2 NavDir;

    public void Start()
    {
        Input.BindAxis(AxisType.RNav, 0, OnRNav);
    }

    void OnRNav(InputValue value)
    {
        NavDir = value.Get<Vector2>();
    }

    void Update()
    {
        // This runs every frame, so a stick held past half deflection moves the list one step per
        // frame.
        if (NavDir.y < -0.5f)
        {
            ChampionRank.MoveDown();
        }
        if (NavDir.y > 0.5f)
        {
            ChampionRank.MoveUp();
        }
    }

    public override void Init(Athlete athlete)
    {
        base.Init(athlete);
        // Cleared so a direction left over from the last opening does not scroll the new list.
        NavDir = Vector2.zero;

        FocusStack.Push(GetComponent<CanvasGroup>(), true);

        var champs = GameStat.GetChampionRanks(GameConfig, athlete);

        ChampionRank.Clear();

        // Ranks are numbered from 1, in the order GetChampionRanks returns.
        int i = 1;
        foreach (var champ in champs)
        {
            ChampionRank.AddObject(ChampionRankPrefab).GetComponent<ChampStatSlot>().Init(i, champ);
            i++;
        }

        EventSystem.current.SetSelectedGameObject(CloseButton);
    }

    public void Close()
    {
        FocusStack.Pop(false);
        gameObject.SetActive(false);
    }
}
