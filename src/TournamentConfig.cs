/*
 * Creates tournaments. CreateTeams generates one team per configured entry and gives the spare
 * symbol and name to any team that clashes with the player's. One CreateTournament shuffles a team
 * list and splits it into four equal seed groups. The other takes the four groups as given and
 * joins them into the team list. Both register the result with Global.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Store;

[CreateAssetMenu (fileName = "TournamentConfig", menuName = "Config/TournamentConfig")]
public class TournamentConfig : CompetitionConfig {
	public int NormalBanpickDepth;

    public List<TeamInfo> CreateTeams(IRandomInterface rand) {
        var teams = new List<TeamInfo>();
        foreach (var config in Teams) {
            var team = config.CreateTeam (rand);
            if(config.Symbol == Global.Get<TeamInfo>().Symbol) {
                team.Symbol = SpareSymbol;
                team.NameKey = SpareName;
            }
            teams.Add (team);
        }
        return teams;
    }

    public TournamentInfo CreateTournament(List<TeamInfo> raw) {
        // Copying lets the shuffle leave the caller's list in its original order.
        var teams = new List<TeamInfo>(raw);
        new UnityRandom().Shuffle(teams);
        // 18 teams give a split of 4, so the seeds hold 16 teams, and the last two shuffled teams
        // stay in Teams without a seed.
        var split = raw.Count / 4;
        var seed1 = teams.Take(split).ToList();
        var seed2 = teams.Skip(split).Take(split).ToList();
        var seed3 = teams.Skip(split * 2).Take(split).ToList();
        var seed4 = teams.Skip(split * 3).Take(split).ToList();

        var tournament = new TournamentInfo {
            Name = Name,
            Symbol = Symbol,
            Teams = teams,
            
            GoldBase = GoldBase,
            MaterialBase = MaterialBase,

            MaxFirstCount = MaxCount,
            Level = Level,

            Seed1 = seed1,
            Seed2 = seed2,
            Seed3 = seed3,
            Seed4 = seed4
        };
        Global.Add(tournament);
        return tournament;
    }

    public TournamentInfo CreateTournament(List<TeamInfo> seed1, List<TeamInfo> seed2, List<TeamInfo> seed3, List<TeamInfo> seed4) {
        // Teams follow seed order, and the seed fields hold the caller's own lists rather than
        // copies.
        var teams = new List<TeamInfo>();
        teams.AddRange(seed1);
        teams.AddRange(seed2);
        teams.AddRange(seed3);
        teams.AddRange(seed4);

        var tournament = new TournamentInfo {
            Name = Name,
            Symbol = Symbol,
            Teams = teams,
            
            GoldBase = GoldBase,
            MaterialBase = MaterialBase,

            MaxFirstCount = MaxCount,
            Level = Level,

            Seed1 = seed1,
            Seed2 = seed2,
            Seed3 = seed3,
            Seed4 = seed4
        };
        Global.Add(tournament);
        return tournament;
    }
}
