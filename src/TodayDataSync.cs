/*
 * Applies incoming packets to TodayData and related stored objects, using three lookups. Sync
 * handlers use packet.ID to choose whose data to overwrite. Request handlers use the sender's
 * PlayerIndex. Global handlers always use the entry at index 0. Sync handlers mostly assign the
 * packet's lists directly instead of merging. Requests taking a recruit index are dropped when it
 * falls outside the recruit list. The item, material and making requests pass their arguments
 * straight to TodayData.
 */
using System.Linq;
using UnityEngine;

public static class TodayDataSync
{
    [SubscribePacket]
    public static void OnAddNews(AddNewsPacket packet)
    {
        // Adds to the data named by packet.ID, not the sender's.
        Store.Global.Get<TodayData>(packet.ID).AddNews(packet.News);
    }

    [SubscribePacket]
    public static void OnRemoveNews(RemoveNewsPacket packet)
    {
        // Acts on the sender's own data, with nothing in the packet choosing what is removed.
        Store.Global.Get<TodayData>(packet.PlayerIndex).RemoveNews();
    }

    [SubscribePacket]
    public static void OnSyncSponserPacket(SyncSponserPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        // Replaces the sponsor list and season stat together, so both come from the same packet.
        today.Sponsers = packet.Sponsers;
        today.NowSeasonStat = packet.NowSeasonStat;
    }

    [SubscribePacket]
    public static void OnSyncSeasonPacket(SyncSeasonPacket packet)
    {
        // Season days and current time are held only in the shared entry 0.
        var today = Store.Global.Get<TodayData>(0);
        today.Days = packet.Days;
    }

    [SubscribePacket]
    public static void OnSyncDayPacket(SyncDayPacket packet)
    {
        var today = Store.Global.Get<TodayData>(0);
        // Copies Season and Day into the existing Time rather than replacing it.
        today.Time.Season = packet.Time.Season;
        today.Time.Day = packet.Time.Day;
    }

    [SubscribePacket]
    public static void OnSyncGlobalBanPacket(SyncGlobalBanPacket packet)
    {
        var today = Store.Global.Get<TodayData>(0);
        today.GlobalBan = packet.GlobalBan;
    }

    [SubscribePacket]
    public static void OnSyncStatSumPacket(SyncStatSumPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        today.StatLevel = packet.StatLevel;
        today.ExpLevel = packet.ExpLevel;
    }

    [SubscribePacket]
    public static void OnSyncDailyActionPacket(SyncDailyActionPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        // All three daily counters are overwritten together from one packet.
        today.RemainActivity = packet.RemainActivity;
        today.RemainSimulation = packet.RemainSimulation;
        today.StreamingCount = packet.StreamingCount;
    }

    [SubscribePacket]
    public static void OnSyncGoldPacket(SyncGoldPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        today.Gold = packet.Gold;
    }

    [SubscribePacket]
    public static void OnSyncMaterialPacket(SyncMaterialPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        // Updates one material count; Index selects the slot in Materials.
        today.Materials[packet.Index] = packet.Count;
    }

    [SubscribePacket]
    public static void OnSyncRecruitPacket(SyncRecruitPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        // The received list replaces the old one, so later recruit indexes refer to the new list's
        // entries.
        today.Recruits = packet.Recruits;
    }

    [SubscribePacket]
    public static void OnSyncMakingPacket(SyncMakingPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        today.Makings = packet.Makings;
    }

    [SubscribePacket]
    public static void OnSyncItemPacket(SyncItemPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        today.Items = packet.Items;
        today.ItemGet = packet.ItemGet;
    }

    [SubscribePacket]
    public static void OnRecruitPacket(RecruitPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        // An Idx equal to Recruits.Count is already out of range, so with three recruits only 0 to
        // 2 pass.
        if (packet.Idx < 0 || packet.Idx >= today.Recruits.Count)
        {
            return;
        }
        today.Recruit(packet.Idx);
    }

    [SubscribePacket]
    public static void OnTryRecruitPacket(TryRecruitPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        if (packet.Idx < 0 || packet.Idx >= today.Recruits.Count)
        {
            return;
        }
        // Tab is written onto the recruit before TryRecruit is called.
        today.Recruits[packet.Idx].Tab = packet.Tab;
        today.TryRecruit(packet.Idx);
    }

    [SubscribePacket]
    public static void OnRemoveRecruitPacket(RemoveRecruitPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        if(packet.Idx < 0 || packet.Idx >= today.Recruits.Count)
        {
            return;
        }
        today.RemoveRecruit(packet.Idx);
    }

    [SubscribePacket]
    public static void OnSyncFacilityPacket(SyncFacilityPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.ID);
        today.Facility = packet.Facility;
    }

    /// <summary>
    /// Looks the upgrade up in the shared config by ID and applies it to the sender; an unknown ID
    /// is ignored.
    /// </summary>
    [SubscribePacket]
    public static void TryUpgradePacket(TryUpgradePacket packet)
    {
        var upgrade = Store.Global.Config.Upgrades.Find(u => u.ID == packet.ID);
        if (upgrade == null)
        {
            return;
        }
        upgrade.Apply(packet.PlayerIndex);
    }

    [SubscribePacket]
    public static void OnRemoveItemGetPacket(RemoveItemGetPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        today.RemoveItemGet(packet.Type, packet.ID);
    }

    [SubscribePacket]
    public static void OnChangeEquipPacket(ChangeEquipPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        today.ChangeEquip(packet.Type, packet.ID);
    }

    [SubscribePacket]
    public static void OnResetMaterialPacket(ResetMaterialPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        today.ResetMaterial(packet.Slot);
    }

    [SubscribePacket]
    public static void OnSetMakingUsedPacket(SetMakingUsedPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        today.SetMakingUsed(packet.Slot, packet.Type, packet.Used);
    }

    [SubscribePacket]
    public static void OnStartMakingPacket(StartMakingPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        today.StartMaking(packet.Slot);
    }

    [SubscribePacket]
    public static void OnCreateItemPacket(CreateItemPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        today.CreateItem(packet.Slot);
    }

    [SubscribePacket]
    public static void OnRunScrimPacket(RunScrimPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        // Each scrim packet spends one simulation from the sender's daily count.
        today.RemainSimulation--;
    }

    [SubscribePacket]
    public static void OnAddScrimStatPacket(AddScrimStatPacket packet)
    {
        // Overwrites any TeamID the sender supplied with the sender's own index before the stat is
        // stored.
        packet.Stat.TeamID = packet.PlayerIndex;
        Store.Global.Add(packet.Stat);
    }

    [SubscribePacket]
    public static void OnSyncPatchData(SyncPatchDataPacket packet)
    {
        // Patch data goes to the single ChampionPatch stored at index 0.
        var champPatch = Store.Global.Get<ChampionPatch>(0);
        champPatch.ApplyPatch(packet.Data);
    }

    [SubscribePacket]
    public static void OnSyncPatch(SyncPatchPacket packet)
    {
        var today = Store.Global.Get<TodayData>(0);
        today.Patch = packet.Patch;
    }

    [SubscribePacket]
    public static void OnSyncPlayerCount(SyncPlayerCountPacket packet)
    {
        // Player count is a single shared value on entry 0.
        var today = Store.Global.Get<TodayData>(0);
        today.PlayerCount = packet.PlayerCount;
    }

    [SubscribePacket]
    public static void OnRecruitCheck(RecruitCheckPacket packet)
    {
        var today = Store.Global.Get<TodayData>(packet.PlayerIndex);
        if (packet.Index < 0 || packet.Index >= today.Recruits.Count)
        {
            return;
        }

        // Clears NeedCheck on the chosen recruit; out-of-range indexes are ignored.
        today.Recruits[packet.Index].NeedCheck = false;
    }

    [SubscribePacket]
    public static void OnSyncSeasonResult(SyncSeasonResultPacket packet)
    {
        // Uses this machine's own player index, since the packet names no player.
        var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);
        today.SetSeasonResult();
    }

    [SubscribePacket]
    public static void OnSyncDays(SyncDaysPacket packet)
    {
        // A missing day array is ignored.
        if (packet.Days == null) return;
        // Copies only as many days as both arrays hold. A local array of 10 and a packet of 12
        // copies 10 and leaves the array length unchanged.
        for (int i = 0; i < Store.Global.Get<TodayData>(0).Days.Length && i < packet.Days.Length; i++)
        {
            Store.Global.Get<TodayData>(0).Days[i] = packet.Days[i];
        }
    }
}
