/*
 * Describes one kind of recruit: its cost and waiting term, both lowered by the player's facility
 * upgrades, and the ranges from which CreateAthlete rolls a new athlete. The athlete gets a random
 * number of distinct champions from the given patch, rolled stats, an age, a discounted salary, a
 * look and a property set from the linked PropertyConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Store;

[CreateAssetMenu (fileName = "RecruitConfig", menuName = "DataConfig/RecruitConfig")]
public class RecruitConfig : ScriptableObject {
    public int Type;
    public string Name;
    public int Potential;
    public RangeInfo AgeRange;
    public RangeInfo AttackRange;
    public RangeInfo DefenceRange;
    public RangeInfo ChampionRange;
    public RangeInfo ExpCountRange;
    public RangeInfo SalaryRange;
    public GameConfig Config;
    public HairConfig Hair;
    public PropertyConfig Properties;
    public int Cost;
    public int Term;

    public int UpgradedCost {
        get {
            var discount = Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.RecruitCost;
            // RecruitCost works as a percent discount. With Cost 1000 and a discount of 20 this
            // gives 1000 * 80 / 100 = 800, and integer division truncates any fraction.
            return Cost * (100 - discount) / 100;
        }
    }
    public int UpgradedTerm {
        get {
            var speed = Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.RecruitSpeed;
            // Each RecruitSpeed point takes one off Term, but never below 1: Term 3 with speed 5
            // gives 1.
            return Mathf.Max (Term - speed, 1);
        }
    }

    public Athlete CreateAthlete(int patch, IRandomInterface rand) {
        var champions = Config.GetChampionsByPatch (patch);
        var exps = new List<ChampionInfo>();

        var count = this.ExpCountRange.RandomInt (rand);
        for(var i=0;i<count;i++){
            var sel = champions.RandomSelect (rand);
            // Removing each pick keeps the same champion from appearing twice.
            champions.Remove (sel);
            exps.Add (sel);
        }
        var discount = Global.Get<TodayData>(NetworkHandler.PlayerIndex).Facility.RecruitCost;

        var stat = new AthleteStat {
            Attack = ExpValue.ByStatValue (this.AttackRange.RandomInt (rand)),
            Defence = ExpValue.ByStatValue (this.DefenceRange.RandomInt (rand)),
            Exp = exps.Select (e => new ChampionExp (e.Name, ExpValue.ByChampValue (this.ChampionRange.RandomInt (rand)))).ToList ()
        };
		var athlete = new Athlete (true, stat, rand) {
			Team = null,
            Potential = this.Potential,
			Age = this.AgeRange.RandomInt (rand),
			Salary = this.SalaryRange.RandomInt (rand) * (100 - discount) / 100,
			Look = AthleteLooks.CreateRandom (this.Hair, rand),
            Result = new PlayerResult(),
            Properties = this.Properties.CreateProperties(rand)
		};
        return athlete;
    }
}
