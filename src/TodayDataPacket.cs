/*
 * Declares the serializable packets that move daily game state between server and clients. Most
 * sync packets carry an ID naming whose TodayData to overwrite. Request packets carry only indexes
 * or slots, and TodayDataSync applies them to the sender's data. Packets with no ID, such as
 * season, day, patch and player count, update the shared entry at index 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using TFM;

/// <summary>
/// Has no fields; its handler calls RemoveNews on the sender's TodayData.
/// </summary>
[Serializable]
public class RemoveNewsPacket : TFMPacket
{
}

[Serializable]
public class AddNewsPacket : TFMPacket
{
    public int ID;
    public News News;
}

[Serializable]
public class SyncSponserPacket : TFMPacket
{
    public int ID;
    public List<Sponser> Sponsers;
    public ConditionStat NowSeasonStat;
}

/// <summary>
/// Replaces the whole day array, whereas SyncDaysPacket copies values into the existing one.
/// </summary>
[Serializable]
public class SyncSeasonPacket : TFMPacket
{
    public int[] Days;
}

[Serializable]
public class SyncDayPacket : TFMPacket
{
    public SeasonTime Time;
}

[Serializable]
public class SyncGlobalBanPacket : TFMPacket
{
    public string GlobalBan;
}

[Serializable]
public class SyncStatSumPacket : TFMPacket
{
    public int ID;
    public int StatLevel;
    public int ExpLevel;
}

[Serializable]
public class SyncDailyActionPacket : TFMPacket
{
    public int ID;
    public int RemainSimulation;
    public int RemainActivity;
    public int StreamingCount;
}

[Serializable]
public class SyncGoldPacket : TFMPacket
{
    public int ID;
    public int Gold;
}

[Serializable]
public class SyncMaterialPacket : TFMPacket
{
    public int ID;
    public int Index;
    public int Count;
}

[Serializable]
public class SyncRecruitPacket : TFMPacket
{
    public int ID;
    public List<RecruitInfo> Recruits;
}

/// <summary>
/// Idx picks an entry in the sender's recruit list; Tab is stored on that entry before the attempt.
/// </summary>
[Serializable]
public class TryRecruitPacket : TFMPacket
{
    public int Idx;
    public int Tab;
}

[Serializable]
public class RemoveRecruitPacket : TFMPacket
{
    public int Idx;
}

[Serializable]
public class RecruitPacket : TFMPacket
{
    public int Idx;
}

[Serializable]
public class SyncMakingPacket : TFMPacket
{
    public int ID;
    public List<ItemMaking> Makings;
}

[Serializable]
public class SyncItemPacket : TFMPacket
{
    public int ID;
    /// <summary>
    /// Items and ItemGet replace the receiver's lists wholesale.
    /// </summary>
    public List<int>[] Items;
    public List<(int, int)> ItemGet;
}

[Serializable]
public class TryUpgradePacket : TFMPacket
{
    public int ID;
}

[Serializable]
public class SyncFacilityPacket : TFMPacket
{
    public int ID;
    public FacilityInfo Facility;
}

[Serializable]
public class RemoveItemGetPacket : TFMPacket
{
    public int Type;
    public int ID;
}

[Serializable]
public class ChangeEquipPacket : TFMPacket
{
    public int Type;
    public int ID;
}

[Serializable]
public class RecruitCheckPacket : TFMPacket
{
    public int Index;
}

[Serializable]
public class ResetMaterialPacket : TFMPacket
{
    public int Slot;
}

[Serializable]
public class SetMakingUsedPacket : TFMPacket
{
    public int Slot;
    public int Type;
    public int Used;
}

[Serializable]
public class StartMakingPacket : TFMPacket
{
    public int Slot;
}

[Serializable]
public class CreateItemPacket : TFMPacket
{
    public int Slot;
}

/// <summary>
/// Has no fields; receiving it spends one of the sender's remaining simulations.
/// </summary>
[Serializable]
public class RunScrimPacket : TFMPacket { }

[Serializable]
public class AddScrimStatPacket : TFMPacket
{
    /// <summary>
    /// The handler overwrites TeamID with the sender's index before storing.
    /// </summary>
    public ScrimStat Stat;
}

[Serializable]
public class SyncPatchDataPacket : TFMPacket
{
    public PatchData Data;
}

[Serializable]
public class SyncPatchPacket : TFMPacket
{
    public int Patch;
}

[Serializable]
public class SyncPlayerCountPacket : TFMPacket
{
    public int PlayerCount;
}

/// <summary>
/// Has no fields; the receiver applies the season result to its own player's data.
/// </summary>
[Serializable]
public class SyncSeasonResultPacket : TFMPacket
{
}

[Serializable]
public class SyncDaysPacket : TFMPacket
{
    public int[] Days;
}
