/*
 * Starts a test game directly. It creates a new save slot named from the current UTC ticks and
 * records it as the recent slot. It fills the global store with fresh data and applies
 * level-specific player counts and patch numbers. It then builds the player's team, the leagues
 * and the worlds, saves, and loads the in-game scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

using UnityEngine;

public class TestStarter : MonoBehaviour
{
	public Config Config;
	public LeagueLevel Level;
	public TeamPower TeamPower;
	public int Gold;
	public bool WithAllChampion;

	public void Start()
	{
		string path = $"slot_{System.DateTime.UtcNow.Ticks}.{Store.Ext}";
		
		FileHandler.SetPrefsString("RecentPlaying", path);
		Store.Global = new Store(Config, path, RandomWrapper.Create());
		Store.Global.Reset();
		
		Store.Global.Add(
			new NameData()
		);
		Store.Global.Add(
			new TodayData(this.Gold, default(UnityRandom), 2022)
		);
		
		// TodayData must already be added before it can be fetched and edited here.
		var today = Store.Global.Get<TodayData>();
		today.CoachName = "핫산";
		today.CoachHair = 0;
		today.IsPlayTutorial = true;
		
		if (this.Level == LeagueLevel.SemiPro)
		{
			today.PlayerCount = 3;
			today.Patch = 3;
		}
		if (this.Level == LeagueLevel.Pro2)
		{
			today.PlayerCount = 4;
			today.Patch = 5;
		}
		if (this.Level == LeagueLevel.Pro)
		{
			today.PlayerCount = 4;
			today.Patch = 7;
		}
		// Applied after the level settings, so it overrides their Patch value.
		if (this.WithAllChampion)
		{
			today.Patch = 99;
		}
		
		Store.Global.Add(new PatchOrderData());
		Store.Global.Add(new ChampionPatch());
		Store.Global.Add(new EventData());
		Store.Global.Add(new UIData());
		Store.Global.Add(new AIGrowthData());
		Store.Global.Add(new KeepData());
		Store.Global.Add(new BanpickModeData());
		
		// Runs after today's Patch and PlayerCount are set.
		Store.Global.Get<PatchOrderData>().InitPatchOrder(today, null, this.Config.Game, default(UnityRandom));
		
		// Competition levels are numbered from 1, hence Level + 1.
		CompetitionConfig testLeagueConfig = this.Config.GetCompetitionConfigByLevel(((int)Level) + 1);
		// Each TeamPower step moves 4 teams down the config list, capped at the last team:
		// TeamPower 2 gives index 8.
		int teamIndex = Mathf.Min(testLeagueConfig.Teams.Count - 1, (int)(TeamPower) * 4);
		var myTeam = testLeagueConfig.Teams[teamIndex].CreateTeam(default(UnityRandom));
		myTeam.NameKey = I18n.Info.Table.Get(myTeam.NameKey);
		myTeam.UseKey = true;
		List<LeagueConfig> leagueConfigs = new List<LeagueConfig>
		{
			Config.Amateur,
			Config.SemiPro,
			Config.Pro2,
			Config.Pro
		};
		foreach (var league in leagueConfigs)
		{
			// Only the league whose level matches the chosen one is created with the flag set.
			league.CreateLeage(league.Level == ((int)Level) + 1, default(UnityRandom));
		}
		today.Worlds = this.Config.Worlds.CreateTeams(default(UnityRandom));
		
		TodayData.StartGame(default(UnityRandom));
		
		Store.Global.SaveFile();

		SceneManager.LoadScene("InGameScene");
	}
}
