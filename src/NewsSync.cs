/*
 * Applies a player's answers to roster, contract and sponsor news. Each handler reads TodayData by
 * the sender's PlayerIndex. It returns quietly when NewsID is out of range, names another kind of
 * news, or the payload fails its checks, so a rejected answer leaves the news incomplete.
 */
using System.Linq;
using System.Collections.Generic;
using System;

public class NewsSync
{
    /// <summary>
    /// Moves each listed athlete to the first team and all others to the academy. It then sends the
    /// reordered roster IDs to clients, where TeamInfoSync rebuilds the list.
    /// </summary>
    [SubscribePacket]
    public static void OnRosterConfirm(RosterConfirmPacket packet)
    {
        TodayData today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        TeamInfo team = Store.Global.Get<TeamInfo>(packet.PlayerIndex);
        if (packet.NewsID < 0 || packet.NewsID >= today.NewsAll.Count)
        {
            return;
        }
        RosterNews rn = today.NewsAll[packet.NewsID] as RosterNews;
        if (rn == null) return;
        foreach (Athlete player in team.Athletes)
        {
            if (packet.FirstTeam.Contains(player.ID))
            {
                player.ChangeBelong(AthleteBelong.FirstTeam);
            }
            else
            {
                player.ChangeBelong(AthleteBelong.Academy);
            }
        }
        // Groups athletes by Belong; List.Sort is not stable, so order within a group may change.
        team.Athletes.Sort((a, b) => a.Belong.CompareTo(b.Belong));
        rn.IsComplete = true;
        NetworkHandler.Instance.BroadcastToClient(new SyncTeamAthletesPacket { ID = packet.PlayerIndex, Athletes = team.Athletes.Select(a => a.ID).ToList() }, false);
    }


    [SubscribePacket]
    public static void OnContractConfirm(ContractConfirmPacket packet)
    {
        TodayData today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        TeamInfo team = Store.Global.Get<TeamInfo>(packet.PlayerIndex);
        if (packet.NewsID < 0 || packet.NewsID >= today.NewsAll.Count)
        {
            return;
        }
        ContractNews cn = today.NewsAll[packet.NewsID] as ContractNews;
        if (cn == null) return;
        // Ok and Cancel together must be at least as large as the roster, and every ID in them
        // must belong to the team.
        if (packet.Ok.Count + packet.Cancel.Count < team.Athletes.Count) return;
        if (!packet.Ok.All(x => team.Athletes.Find(ai=>ai.ID==x) != null)) return;
        if (!packet.Cancel.All(x => team.Athletes.Find(ai => ai.ID == x) != null)) return;
        // Only renewed athletes are paid. With next salaries 100, 200 and 300 and Ok holding the
        // first two, cost is 300, and less gold than that rejects the answer.
        int cost = packet.Ok.Sum(id => team.Athletes.Find(a => a.ID == id).NextSalary);
        if (today.Gold < cost)
        {
            return;
        }
        cn.Ok = packet.Ok;
        cn.Cancel = packet.Cancel;
        cn.IsComplete = true;
        today.AddGold(-cost);
        // ToList snapshots the matches so removing athletes does not alter the sequence being
        // enumerated.
        foreach (Athlete player in team.Athletes.Where(a => packet.Cancel.Contains(a.ID)).ToList())
        {
            team.RemoveAthlete(player);
        }
        foreach (Athlete player in team.Athletes)
        {
            player.Salary = player.NextSalary;
            EventHandler.Publish(new ContractEvent { Year = player.PlayingSeason + 1 });
            NetworkHandler.Instance.BroadcastToClient(new SyncAthleteSalaryPacket { ID = player.ID, Salary = player.Salary }, false);
        }
    }

    [SubscribePacket]
    public static void OnSponserConfirm(SponserConfirmPacket packet)
    {
        TodayData today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        if (packet.NewsID < 0 || packet.NewsID >= today.NewsAll.Count)
        {
            return;
        }
        SponserNews news = today.NewsAll[packet.NewsID] as SponserNews;
        if (news == null) return;
        // The set catches duplicates: Selected [0, 2, 2] gives a set of two against a list of
        // three, so the answer is dropped.
        var sel = new HashSet<int>(packet.Selected);
        if (packet.Selected.Any(s => s < 0 || s >= news.Sponsers.Count) || sel.Count != packet.Selected.Count)
            return;
        // Keeps selection order up to the facility's sponsor limit; with a limit of 2, [3, 0, 1]
        // keeps sponsors 3 and 0.
        today.Sponsers = packet.Selected.Take(today.Facility.SponserLimit).Select(s => news.Sponsers[s]).ToList();
        news.IsComplete = true;
    }
}
