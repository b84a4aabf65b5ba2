/*
 * Builds and starts a test match from lists set in the inspector, without a league schedule. Init
 * hides every athlete slot, creates an event match and its rule, and builds a Game with a random
 * seed. It then adds one generated athlete and champion per player for each team, starts the view
 * and sets the phase to InMatch. EndMatch does nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

public class TestMatchHandler : MatchHandler
{
    public List<AthleteStat> BluePlayer;
    public List<AthleteStat> RedPlayer;
    public List<string> BlueChamp;
    public List<string> RedChamp;
    public Strategy BlueStrategy;
    public Strategy RedStrategy;
    public EventMatchType EventType;
    public ChampionCategory EventCategory;

    /// <summary>
    /// BlueChamp and BlueAthletes need at least BluePlayer.Count entries, and the red lists need at
    /// least RedPlayer.Count.
    /// </summary>
    protected override void Init()
    {
        // All slots start hidden; only slots that receive an athlete are shown again.
        foreach (MatchAthleteSlot slot in BlueAthletes) slot.gameObject.SetActive(false);
        foreach (MatchAthleteSlot slot in RedAthletes) slot.gameObject.SetActive(false);

        EventMatchData eventMatch = new()
        {
            Category = EventCategory,
            Type = EventType
        };

        Match = new MatchSchedule
        {
            EventMatch = eventMatch
        };
        Rule = CreateRule(eventMatch);
        // The seed is taken from [0, 100000000), since the integer Range excludes the upper bound.
        Game = new Game(BluePlayer.Count, 1, WinMatch, Config.Game, BlueTeam, RedTeam, new RandomWrapper(UnityEngine.Random.Range(0, 100000000)), true, Rule, BlueStrategy, RedStrategy);

        for (int i = 0; i < BluePlayer.Count; i++)
        {
            // Every generated athlete gets Attack stat 1, Defence stat 999 and no champion
            // experience.
            AthleteStat stat = new()
            {
                Attack = ExpValue.ByStatValue(1),
                Defence = ExpValue.ByStatValue(999),
                Exp = new List<ChampionExp>()
            };

            Athlete athlete = new(false, stat, new UnityRandom())
            {
                ID = i,
                Name = $"`{i}",
                Team = null,
                Look = new AthleteLooks(),
                Result = new PlayerResult(),
                Properties = new List<AthleteProperty>(),
            };

            BlueAthletes[i].gameObject.SetActive(true);
            BlueAthletes[i].Init(athlete);
            int blueID = Game.AddChampion(BlueChamp[i], TeamType.Blue, athlete);
            BlueAthletes[i].InitInfo(View, blueID, BlueChamp[i]);
        }
        for (int i = 0; i < RedPlayer.Count; i++)
        {
            AthleteStat stat = new()
            {
                Attack = ExpValue.ByStatValue(1),
                Defence = ExpValue.ByStatValue(999),
                Exp = new List<ChampionExp>()
            };

            // Red IDs start at 5, so with three players per side Blue uses 0–2 and Red uses 5–7.
            Athlete athlete = new(false, stat, new UnityRandom())
            {
                ID = 5 + i,
                Name = $"`{5 + i}",
                Team = null,
                Look = new AthleteLooks(),
                Result = new PlayerResult(),
                Properties = new List<AthleteProperty>(),
            };

            RedAthletes[i].gameObject.SetActive(true);
            RedAthletes[i].Init(athlete);
            int redID = Game.AddChampion(RedChamp[i], TeamType.Red, athlete);
            RedAthletes[i].InitInfo(View, redID, RedChamp[i]);
        }

        // InitMatch runs only after both teams' champions have been added to Game.
        for (int i = 0; i < BluePlayer.Count; i++)
        {
            BlueAthletes[i].InitMatch();
        }
        for (int i = 0; i < RedPlayer.Count; i++)
        {
            RedAthletes[i].InitMatch();
        }

        KillLogList.Init(View);
        View.Init(Game);
        View.Subscribe<KillEvent>(OnKill);

        // View.Run is called before IsPlay is set, and the phase changes last.
        View.Run();
        View.IsPlay = true;

        Phase = MatchPhase.InMatch;
    }

    public override void EndMatch()
    {
    }
}
