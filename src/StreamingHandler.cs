using UnityEngine;

/// <summary>
/// The outcome of a streaming activity: the team earns the stream's reward, the athlete gains
/// fans, and one of the day's activities is used.
/// </summary>
public static class StreamingHandler {
	/// <summary>bonus is the stream's success chance in percent (100: the safe, fixed reward).</summary>
	public static void CreateResult(int athleteId, int bonus) {
		var athlete = Store.Global.Get<Athlete>(athleteId);
		var index = athlete.Team.ID;
		var today = Store.Global.Get<TodayData>(index);
		var config = Store.Global.Config.Streaming;
		var rand = new UnityRandom();

		today.StreamingCount++;
		var reward = config.GetReward(index, athlete, Mathf.Clamp(bonus, 1, 100)).RandomInt(rand);
		today.AddGold(Mathf.RoundToInt(reward * (1 + athlete.Entertainer * config.EntertainerDonationCoef)));
		athlete.Fan += Mathf.RoundToInt(Mathf.Sqrt(athlete.Entertainer) * config.EntertainerFanIncCoef);
		athlete.PlayStreaming = true;
		today.RemainActivity--;
	}
}
