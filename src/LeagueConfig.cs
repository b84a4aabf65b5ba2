/*
 * Builds a league of at most ten teams: the player's team first when asked, then teams generated
 * from the configured list, each registered with Global by CreateTeam. CreateWithTeams wraps any
 * team list in a LeagueInfo that carries this config's values, and registers that league with
 * Global.
 */
using System.Collections.Generic;
using UnityEngine;
using static Store;

[CreateAssetMenu (fileName = "LeagueConfig", menuName = "Config/LeagueConfig")]
public class LeagueConfig : CompetitionConfig {
    public RangeInfo SponserRange;
    public RangeInfo SponserMaterialRange;
    public List<SponserConditionConfigData> SponserCondition;

    public LeagueInfo CreateLeage(bool withPlayerTeam, IRandomInterface rand) {
        var teams = new List<TeamInfo>();
        if(withPlayerTeam) {
            teams.Add(Global.Get<TeamInfo>());
        }
        foreach(var config in Teams) {
            // The check runs before creation, so with the player's team included only nine
            // configured teams are generated and the rest are never built.
            if(teams.Count == 10) {
                break;
            }
            var team = config.CreateTeam(rand);
            // A generated team that shares the player's symbol takes the spare symbol and name,
            // even when the player's team is left out.
            if(config.Symbol == Global.Get<TeamInfo>().Symbol) {
                team.Symbol = SpareSymbol;
                team.NameKey = SpareName;
            }
            teams.Add(team);
        }
        return CreateWithTeams(teams);
    }

    public LeagueInfo CreateWithTeams(List<TeamInfo> teams) {
        var league = new LeagueInfo {
            Name = Name,
            Symbol = Symbol,
            Teams = new List<TeamInfo>(teams),
            Level = Level,
            GoldBase = GoldBase,
            MaterialBase = MaterialBase,
            Sponser = SponserRange,
            MaxFirstCount = MaxCount
        };
        Global.Add(league);
        return league;
    }
}
