/*
 * Generates a team of four new athletes. Each athlete rolls attack, defence and two champion
 * skills from the config ranges. DifficultySetting raises each roll by a bonus based on the
 * current game difficulty and this team's stat level. Age, salary and potential are fixed.
 * Athletes are registered with Global by AddFirst, and the finished team by Add.
 */
using System.Collections.Generic;
using UnityEngine;
using static Store;

[CreateAssetMenu (fileName = "TeamConfig", menuName = "Config/TeamConfig")]
public class TeamConfig : ScriptableObject {
    public string Name;
    public int Symbol;
    public RangeInfo AttackRange;
    public RangeInfo DefenceRange;
    public RangeInfo ChampionRange;
    public GameConfig Config;
    public DifficultySetting Difficulty;
    public HairConfig Hair;
    public PropertyConfig Properties;
    public int TeamStatLevel;

    public Athlete CreateAthlete(IRandomInterface rand) {
        // Falls back to Normal when Get returns null for index 0.
        var difficulty = Global.Get<GamePlusData>(0)?.Difficulty ?? GameDifficulty.Normal;
        var champions = this.Config.GetChampionsByPatch (Global.Get<TodayData>(0).Patch);
        var first = champions.RandomSelect (rand);
        // Removing the first pick keeps the second champion from repeating it.
        champions.Remove (first);
        var second = champions.RandomSelect (rand);
        // The same stat bonus goes to attack and defence, and the experience bonus goes to both
        // champions.
        var statCoef = Difficulty.GetStat(difficulty, TeamStatLevel);
        var expCoef = Difficulty.GetExp(difficulty, TeamStatLevel);
        var stat = new AthleteStat {
            Attack = ExpValue.ByStatValue (this.AttackRange.RandomInt (rand) + statCoef),
            Defence = ExpValue.ByStatValue (this.DefenceRange.RandomInt (rand) + statCoef),
            Exp = new List<ChampionExp> () {
                new ChampionExp (first.Name, ExpValue.ByChampValue (this.ChampionRange.RandomInt (rand) + expCoef)),
                new ChampionExp (second.Name, ExpValue.ByChampValue (this.ChampionRange.RandomInt (rand) + expCoef))
            }
        };
        var athlete = new Athlete (true, stat, rand) {
            Team = null,
            Potential = 0,
            Salary = 100,
            Age = 17,
            Look = AthleteLooks.CreateRandom (Hair, rand),
            Result = new PlayerResult(),
            Properties = Difficulty.GetProperty(difficulty, this.Properties).CreateProperties(rand)
        };
        Global.AddFirst (athlete);
        return athlete;
    }

    public TeamInfo CreateTeam(IRandomInterface rand) {
        var team = new TeamInfo {
            NameKey = Name,
            Symbol = Symbol
        };
        for (var i = 0; i < 4; i++) {
            team.AddAthlete (CreateAthlete (rand));
        }
        Global.Add(team);
        return team;
    }
}
