using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Records the match for the news: the picture, taken when the game starts, the player's athlete
/// of note after each set (the best kills and assists less deaths), then at the end of the fixture
/// a news item of the result with the picture and the athlete of note most often.
/// </summary>
public class NewsImageHandler : MonoBehaviour {
	public RenderTexture Frame;

	protected byte[] Picture;

	readonly List<AthleteMatchStat> SetBest = new List<AthleteMatchStat>();

	public void InitData() {
		Picture = Frame.ToTexture2D().EncodeToPNG();
	}

	public void OnSetEnd(MatchSchedule match, List<AthleteMatchStat> stats, bool isPlayerWin) {
		var mine = stats.Where(s => s.Athlete.Team?.ID == NetworkHandler.PlayerIndex).ToList();
		if (mine.Count > 0) {
			SetBest.Add(mine.MaxBy(s => s.Stat.Kill + s.Stat.Assist - s.Stat.Death));
		}
	}

	public void OnMatchEnd(MatchSchedule match, List<AthleteMatchStat> stats, bool isPlayerWin) {
		var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);
		var enemy = match.BlueTeam.ID == NetworkHandler.PlayerIndex ? match.RedTeam : match.BlueTeam;
		var score = match.BlueTeam.ID == NetworkHandler.PlayerIndex ? $"{match.BlueScore}:{match.RedScore}" : $"{match.RedScore}:{match.BlueScore}";
		var param = new Dictionary<string, string> { { "team", enemy.Name }, { "score", score } };
		var best = SetBest.GroupBy(s => s.AthleteID).OrderByDescending(g => g.Count()).FirstOrDefault();
		if (best != null) {
			param["athlete"] = best.First().Athlete.Name;
			param["kill"] = $"{best.Sum(s => s.Stat.Kill)}";
			param["death"] = $"{best.Sum(s => s.Stat.Death)}";
			param["assist"] = $"{best.Sum(s => s.Stat.Assist)}";
		}
		var type = isPlayerWin ? "good" : "bad";
		today.AddNews(new LeagueNews(today.Time, type, param, param, Picture) {
			Key = $"news.match_{type}.title",
			ContentsKey = $"news.match_{type}.contents",
		});
		SetBest.Clear();
	}
}
