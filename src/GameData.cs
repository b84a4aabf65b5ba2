/*
 * Builds a fresh game in Store.Global. It clears the store, registers one of each global savable,
 * sets up TodayData with the coach, the first patch and the opening news, and adds the user team
 * with its starting athletes. It then creates the leagues and world teams, randomizes hair and
 * strategy for every team and saves to the store's file. A non-null plus skips the tutorial news
 * and sets IsPlayTutorial.
 */
using System;
using System.Collections.Generic;

public class GameData {
	public static void CreateNewGame(TeamInfo userTeam, string coachName, int coachHair, Config config,
		HairConfig coachHairConfig, IRandomInterface rand, GamePlusData plus = null, BanpickModeData mode = null) {
		userTeam.UseKey = true;
		Store.Global.Reset();

		if (plus != null) {
			Store.Global.Add(plus);
		}

		Store.Global.Add(new PatchOrderData());
		Store.Global.Add(new ChampionPatch());
		Store.Global.Add(new NameData());
		Store.Global.Add(new EventData());
		Store.Global.Add(new UIData());
		Store.Global.Add(new KeepData());
		Store.Global.Add(new AIGrowthData());
		Store.Global.Add(mode ?? new BanpickModeData());
		Store.Global.Add(new TodayData(200, rand, TodayData.FirstSeason));
		var todayData = Store.Global.Get<TodayData>(0);
		todayData.CoachName = coachName;
		todayData.CoachHair = coachHair;
		// Defaults to 2 players when no plus data is given.
		todayData.PlayerCount = plus?.PlayerCount ?? 2;
		
		// Must run after TodayData exists and before StartPatch, whose result becomes the current
		// patch.
		Store.Global.Get<PatchOrderData>(0).InitPatchOrder(todayData, plus, config.Game, rand);
		int firstPatch = Store.Global.Get<BanpickModeData>(0).StartPatch(todayData.PlayerCount);
		todayData.Patch = firstPatch;
		todayData.AddNews(new News(todayData.Time, "news.start.title",
			new Dictionary<string, string>() {{"coach", todayData.CoachName}, {"name", userTeam.NameKey}}, "news.start.contents",
			new Dictionary<string, string>() {{"coach", todayData.CoachName}, {"name", userTeam.NameKey}}));
		if (plus == null) {
			todayData.AddNews("tutorial_training");
		}

		Store.Global.Add(userTeam);
		foreach (var v in config.StartMember) {
			userTeam.AddAthlete(v.CreateAthlete(config.Hair, rand));
		}

		var configs = new List<LeagueConfig>() {
			config.Amateur,
			config.SemiPro,
			config.Pro2,
			config.Pro,
		};
		foreach (var v in configs) {
			// Each league is created with true only when its Level is 1.
			v.CreateLeage(v.Level == 1, rand);
		}

		var worlds = config.Worlds.CreateTeams(rand);
		Store.Global.Get<TodayData>(0).Worlds = worlds;

		foreach (var v in Store.Global.GetAll<TeamInfo>()) {
			v.Hair = rand.Range(0, coachHairConfig.Hairs.Count - 1);
		}

		TodayData.StartGame(rand);

		foreach (var v in Store.Global.GetAll<TeamInfo>()) {
			v.ResetStrategy(rand);
		}

		if (plus != null) {
			todayData.IsPlayTutorial = true;
		}

		// Throws InvalidOperationException if Store.Global was built without a file path.
		Store.Global.SaveFile();
	}
}
