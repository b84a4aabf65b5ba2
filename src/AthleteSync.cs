/*
 * Each packet class carries one athlete change keyed by an athlete ID in Store.Global, and the
 * static AthleteSync handlers marked [SubscribePacket] look the athlete up and apply that change.
 * The Sync handlers overwrite or append a field and do nothing when the ID has no athlete. The
 * handlers for firing, renaming, training points, the new-champion category and the new-champion
 * check also require the athlete's team ID to equal the packet's PlayerIndex. Renaming takes two
 * steps: OnChangeNamePacket applies the name and broadcasts a SyncNamePacket, and OnSyncName
 * applies that packet through the same I18n name table.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class SyncAthleteAgePacket: TFMPacket
{
	public int ID;
	public int Age;
}

[System.Serializable]
public class SyncStatHistoryPacket: TFMPacket
{
	public int ID;
	public StatPoint History;
}

[System.Serializable]
public class SyncConditionPacket: TFMPacket
{
	public int ID;
	public int Condition;
}

[System.Serializable]
public class SyncAthleteStatPacket: TFMPacket
{
	public int ID;
	public AthleteStat Stat;
}

[System.Serializable]
public class SyncAthleteTrainingPacket: TFMPacket
{
	public int ID;
	/// <summary>
	/// The handler assigns this dictionary itself to Athlete.Training, so it replaces the old one
	/// rather than merging into it.
	/// </summary>
	public Dictionary<string, int> Training;
}

[System.Serializable]
public class SyncAthleteBelongPacket: TFMPacket
{
	public int ID;
	public AthleteBelong Belong;
}

[System.Serializable]
public class SyncAthleteFirePacket: TFMPacket
{
	public int Team;
	public int ID;
}

[System.Serializable]
public class SyncNamePacket: TFMPacket
{
	public int ID;
	public string Name;
}

[System.Serializable]
public class AthleteFirePacket: TFMPacket
{
	public int ID;
}

[System.Serializable]
public class ChangeNamePacket: TFMPacket
{
	public int ID;
	public string Name;
}

[System.Serializable]
public class ChangeTrainingPointPacket: TFMPacket
{
	public int ID;
	public string Data;
	public bool IsPlus;
}

[System.Serializable]
public class ResetTrainingPointPacket: TFMPacket
{
	public int ID;
}

[System.Serializable]
public class AddAthletePacket: TFMPacket
{
	public int ID;
	public Athlete Athlete;
}

[System.Serializable]
public class RemoveAthletePacket: TFMPacket
{
	public int ID;
}

[System.Serializable]
public class SyncAthletePlayerResultPacket: TFMPacket
{
	/// <summary>
	/// The athlete's ID travels inside Data, not as a separate field of the packet.
	/// </summary>
	public SyncPlayerResultData Data;
}

[System.Serializable]
public class SyncAthleteFanPacket: TFMPacket
{
	public int ID;
	public int Fan;
}

[System.Serializable]
public class SyncAthletePropertyPacket: TFMPacket
{
	public int ID;
	public List<AthleteProperty> Properties;
}

[System.Serializable]
public class SyncAthleteSalaryPacket: TFMPacket
{
	public int ID;
	public int Salary;
}

[System.Serializable]
public class SetNewChampCategoryPacket: TFMPacket
{
	public int ID;
	public ChampionCategory Category;
}

[System.Serializable]
public class SyncAthleteNewChampPacket: TFMPacket
{
	public int ID;
	public string NewChamp;
}

[System.Serializable]
public class CheckNewChampPacket: TFMPacket
{
	public int ID;
}

[System.Serializable]
public class SyncPlayingSeasonPacket: TFMPacket
{
	public int ID;
	public int Season;
}

public static class AthleteSync
{
	[SubscribePacket]
	public static void OnSyncAthleteAgePacket(SyncAthleteAgePacket packet)
	{
		// An ID with no athlete in the store turns the update into a no-op.
		if (Store.Global.Get<Athlete>(packet.ID) == null) return;
		Store.Global.Get<Athlete>(packet.ID).Age = packet.Age;
	}
	
	[SubscribePacket]
	public static void OnSyncStatHistoryPacket(SyncStatHistoryPacket packet)
	{
		if (Store.Global.Get<Athlete>(packet.ID) == null) return;
		// This appends rather than replaces, so handling the same packet twice leaves two
		// identical points in StatHistory.
		Store.Global.Get<Athlete>(packet.ID).StatHistory.Add(packet.History);
	}
	
	[SubscribePacket]
	public static void OnSyncConditionPacket(SyncConditionPacket packet)
	{
		if (Store.Global.Get<Athlete>(packet.ID) == null) return;
		Store.Global.Get<Athlete>(packet.ID).Condition = packet.Condition;
	}
	
	[SubscribePacket]
	public static void OnSyncAthleteStatPacket(SyncAthleteStatPacket packet)
	{
		if (Store.Global.Get<Athlete>(packet.ID) == null) return;
		// The stat goes through Athlete.ResetStat instead of a plain field assignment.
		Store.Global.Get<Athlete>(packet.ID).ResetStat(packet.Stat);
	}
	
	[SubscribePacket]
	public static void OnSyncAthleteTrainingPacket(SyncAthleteTrainingPacket packet)
	{
		if (Store.Global.Get<Athlete>(packet.ID) == null) return;
		Store.Global.Get<Athlete>(packet.ID).Training = packet.Training;
	}
	
	[SubscribePacket]
	public static void OnSyncAthleteBelongPacket(SyncAthleteBelongPacket packet)
	{
		if (Store.Global.Get<Athlete>(packet.ID) == null) return;
		Store.Global.Get<Athlete>(packet.ID).Belong = packet.Belong;
	}
	
	[SubscribePacket]
	public static void OnSyncAthleteFan(SyncAthleteFanPacket packet)
	{
		if (Store.Global.Get<Athlete>(packet.ID) == null) return;
		Store.Global.Get<Athlete>(packet.ID).Fan = packet.Fan;
	}
	
	[SubscribePacket]
	public static void OnAthleteFirePacket(AthleteFirePacket packet)
	{
		// The counts come from the team at the packet's PlayerIndex and are taken before the
		// athlete is checked; the removal below targets that same team.
		TodayData data = Store.Global.Get<TodayData>(0);
		TeamInfo team = Store.Global.Get<TeamInfo>(packet.PlayerIndex);
		int maxPlayerSize = data.PlayerCount;
		int firstTeamSize = team.Athletes.Count(a => a.Belong == AthleteBelong.FirstTeam);
		int teamMemberSize = team.Athletes.Count;
		
		Athlete athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		// Only the athlete's own team may fire them. A free athlete has a null Team, so the chain
		// yields null, which never equals PlayerIndex, and the request is dropped.
		if (athlete?.Team?.ID != packet.PlayerIndex) return;
		// Unless bit 256 of TodayType is set, two roster checks apply. With PlayerCount 5, a team
		// of exactly 5 athletes can fire nobody, and a team of 7 with 5 on the FirstTeam can fire
		// one of its 2 others but no FirstTeam athlete. With the bit set, neither check runs.
		if ((data.TodayType & 256) == 0)
		{
			if (teamMemberSize == maxPlayerSize) return;
			if (firstTeamSize == maxPlayerSize && athlete.Belong == AthleteBelong.FirstTeam) return;
		}
		
		Store.Global.Get<TeamInfo>(packet.PlayerIndex).RemoveAthlete(athlete);
	}
	
	[SubscribePacket]
	public static void OnChangeNamePacket(ChangeNamePacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		if (athlete?.Team?.ID != packet.PlayerIndex) return;

		// Names shorter than 2 characters are ignored; longer ones pass through
		// TextInputLengthLimiter.LimitText with a limit of 16 before use.
		if (packet.Name.Length < 2) return;

		var newName = TextInputLengthLimiter.LimitText(packet.Name, 16);
		// The rename goes into I18n.Info.Table under the athlete's current Name rather than into
		// an Athlete field. The broadcast carries newName, so receivers apply the limited text,
		// not the raw request.
		I18n.Info.Table.ChangeName(athlete.Name, newName);
		
		NetworkHandler.Instance.BroadcastToClient<SyncNamePacket>(new SyncNamePacket()
			{ ID=packet.ID, Name=newName });
	}
	
	[SubscribePacket]
	public static void OnChangeTrainingPointPacket(ChangeTrainingPointPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		if (athlete?.Team?.ID != packet.PlayerIndex) return;

		// IsPlus chooses between PlusPoint and MinusPoint, and Data is passed to either one
		// unchanged.
		if (packet.IsPlus)
		{
			athlete.PlusPoint(packet.Data);
		}
		else
		{
			athlete.MinusPoint(packet.Data);
		}
	}
	
	[SubscribePacket]
	public static void OnAddAthletePacket(AddAthletePacket packet)
	{
		// The athlete is stored under the packet's ID with Set, with no null or team check.
		Store.Global.Set(packet.ID, packet.Athlete);
	}

	[SubscribePacket]
	public static void OnRemoveAthletePacket(RemoveAthletePacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		// The athlete stays in Store.Global and only its Team link is cleared. That also makes the
		// team-ownership checks in this class reject later requests for it.
		athlete.Team = null;
	}
	
	[SubscribePacket]
	public static void OnSyncAthleteSalary(SyncAthleteSalaryPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		athlete.Salary = packet.Salary;
	}
	
	[SubscribePacket]
	public static void OnSyncAthletePlayerResult(SyncAthletePlayerResultPacket packet)
	{
		var d = packet.Data;
		var athlete = Store.Global.Get<Athlete>(d.ID);
		if (athlete == null) return;
		// Each packet replaces Result with a fresh PlayerResult built from the seven counters in
		// Data, so results do not add up across packets.
		athlete.Result = new PlayerResult
		{
			Deal = d.Deal,
			Heal = d.Heal,
			Tank = d.Tank,
			Kill = d.Kill,
			Assist = d.Assist,
			Death = d.Death,
			Set = d.Set,
		};
	}

	[SubscribePacket]
	public static void OnSyncAthleteProperty(SyncAthletePropertyPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		// The packet's list becomes Properties as it is, replacing the previous list.
		athlete.Properties = packet.Properties;	}
	
	[SubscribePacket]
	public static void OnResetTrainingPoint(ResetTrainingPointPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		// No separate null check is needed: for a missing athlete the null-conditional chain
		// yields null, which never equals PlayerIndex, so the method returns before ResetPoint.
		if (athlete?.Team?.ID != packet.PlayerIndex) return;
		athlete.ResetPoint();
	}
	
	[SubscribePacket]
	public static void OnSetNewChampionCategory(SetNewChampCategoryPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete?.Team?.ID != packet.PlayerIndex) return;
		// The same ownership rule applies, and the category is handed to
		// Athlete.SetNewChampCategory.
		athlete.SetNewChampCategory(packet.Category);
	}
	
	[SubscribePacket]
	public static void OnSyncNewChamp(SyncAthleteNewChampPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		athlete.NewChamp = packet.NewChamp;
	}
	
	[SubscribePacket]
	public static void OnCheckNewChamp(CheckNewChampPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete?.Team?.ID != packet.PlayerIndex) return;
		// The check clears NewChamp to null, and a later SyncAthleteNewChampPacket can set it
		// again.
		athlete.NewChamp = null;
	}
	
	[SubscribePacket]
	public static void OnSyncName(SyncNamePacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		// This applies the name broadcast by OnChangeNamePacket with the same table call, keyed by
		// the athlete's Name as it currently stands.
		I18n.Info.Table.ChangeName(athlete.Name, packet.Name);
	}
	
	[SubscribePacket]
	public static void OnSyncPlayingSeason(SyncPlayingSeasonPacket packet)
	{
		var athlete = Store.Global.Get<Athlete>(packet.ID);
		if (athlete == null) return;
		athlete.PlayingSeason = packet.Season;	}
}
