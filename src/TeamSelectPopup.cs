/*
 * Shows a team-select popup that lists every TeamInfo in the store, with the local player's own
 * team summarized at the top; it refreshes when opened and again every frame.
 */
using Ver2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamSelectPopup : PopupWindow
{
    public Image MyLogo;
    public Text MyTeam;
    public GameObject SlotPrefab;
    public Transform Container;
    public Text Attack;
    public Text Defence;

    public LobbyTeamContainer Teams;
    public LeagueLobby Lobby;
    public AthleteInfoPopup Info;

    List<GameObject> Slots = new List<GameObject>();

    protected override void OpenInternal()
    {
        UpdateInfo();
    }

    void Update()
    {
        UpdateInfo();
    }

    void UpdateInfo()
    {
        var mine = Store.Global.QuerySingle<TeamInfo>(t => Teams.GetMatching(t.ID) == SDK.Matchmaking.Id);
        MyLogo.sprite = mine.Logo;
        MyTeam.text = mine.Name;
        Attack.text = string.Format("{0}", mine.Attack);
        Defence.text = string.Format("{0}", mine.Defence);

        // The slot pool only grows, adding one instantiated prefab per team, parented without
        // keeping world position.
        while (Slots.Count < Store.Global.Count<TeamInfo>())
        {
            var obj = Instantiate(SlotPrefab);
            obj.transform.SetParent(Container, false);
            Slots.Add(obj);
        }
        // Teams with no matched player are shown as bots, numbered in store order from 1: with
        // teams A (player), B and C, B is Bot 1 and C is Bot 2.
        int botIdx = 1;
        for(int i = 0; i < Store.Global.Count<TeamInfo>(); i++)
        {
            var team = Store.Global.Get<TeamInfo>(i);
            var player = Teams.GetMatching(team.ID);
            if (player != null)
            {
                Slots[i].GetComponent<TeamSelectSlot>().Init(Lobby, Info, team, player.Value);
            }
            else
            {
                Slots[i].GetComponent<TeamSelectSlot>().InitBot(Lobby, Info, team, botIdx);
                botIdx++;
            }
        }
    }
}
