using System;

/// <summary>An athlete's numbers in one set: the champion played, kills, deaths, assists, damage and healing.</summary>
[Serializable]
public class AthleteGameStat {
	public string Champion;
	public int Kill;
	public int Death;
	public int Assist;
	public int Dealing;
	public int Damaged;
	public int Healing;
}

/// <summary>A set's numbers of one athlete, kept by ID in the set's GameStat.</summary>
[Serializable]
public class AthleteMatchStat {
	public int AthleteID;
	public AthleteGameStat Stat;

	public Athlete Athlete => Store.Global.Get<Athlete>(AthleteID);
}
