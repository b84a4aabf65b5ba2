using System;
using System.Collections.Generic;
using System.Linq;
using Banpick;
using New;
using UnityEngine;

/// <summary>
/// One set of a match as it is simulated: the two sides' champions (each played by an athlete),
/// their bans, strategies and the rule, advanced a frame at a time until IsEnd. Scores are kills.
/// </summary>
public class Game {
	public readonly int PlayerCount;
	// The set's number within its match (1 for the first).
	public readonly int Set;
	public readonly int WinMatch;
	public readonly GameConfig Config;
	public readonly TeamInfo BlueTeam;
	public readonly TeamInfo RedTeam;
	public RandomWrapper Rand;
	public readonly GameRule Rule;

	public Strategy BlueStrategy;
	public Strategy RedStrategy;

	public readonly List<string> BlueBan = new List<string>();
	public readonly List<string> RedBan = new List<string>();
	public readonly List<Champion> Champions = new List<Champion>();
	public readonly List<IGameEvent> Events = new List<IGameEvent>();

	// The field: blue starts on the left, red on the right.
	public const int Width = 1200;
	public const int Height = 600;
	// The share of a hit's strength that is taken off the target's health.
	const float DamageScale = 0.25f;

	// Regulation time and the time to respawn in frames, the athletes' weight in percent and
	// whether the damage dealt decides the set: the rule may change them when the game starts.
	public int Length;
	public int RespawnTime;
	public int AthletePower = 100;
	public bool ByDamage;

	public int Frame;
	public int BlueScore;
	public int RedScore;
	public bool IsEnd;
	public TeamType Winner;

	public Game(int playerCount, int set, int winMatch, GameConfig config, TeamInfo blue, TeamInfo red,
		RandomWrapper rand, bool isVisual, GameRule rule = null, Strategy? blueStrategy = null, Strategy? redStrategy = null) {
		PlayerCount = playerCount;
		Set = set;
		WinMatch = winMatch;
		Config = config;
		BlueTeam = blue;
		RedTeam = red;
		Rand = rand;
		Rule = rule ?? new GameRule();
		Length = config.Setting.GameLength;
		RespawnTime = FramePerSecond * 5;
		SetStrategy(blueStrategy ?? blue?.Strategy ?? new Strategy(), redStrategy ?? red?.Strategy ?? new Strategy());
	}

	public Strategy GetStrategy(TeamType team) {
		return team == TeamType.Blue ? BlueStrategy : RedStrategy;
	}

	public int GetScore(TeamType team) {
		return team == TeamType.Blue ? BlueScore : RedScore;
	}

	/// <summary>
	/// Puts the athlete on the field with the named champion (its patch from the career unless one
	/// is given) and returns the champion's entity ID. isChange marks an athlete swapped in after
	/// the first set.
	/// </summary>
	public int AddChampion(string name, TeamType team, Athlete athlete, bool isChange = false, PatchData patch = null) {
		var info = Config.GetChampionByName(name);
		patch = patch ?? Store.Global.Get<ChampionPatch>(0)?.GetPatch(name) ?? new PatchData(name);
		var champion = info.Name == nameof(Ogre) ? new Ogre(this, info, team, patch) : new Champion(this, info, team, patch);
		champion.ID = Champions.Count;
		champion.Athlete = new AthleteCache(athlete);
		champion.IsChange = isChange;
		Champions.Add(champion);
		return champion.ID;
	}

	public void AddEvent(IGameEvent e) {
		Events.Add(e);
	}

	public void SetStrategy(Strategy blue, Strategy red) {
		BlueStrategy = blue;
		RedStrategy = red;
	}

	public List<Champion> FindChampions(Func<Champion, bool> pred) {
		return Champions.Where(pred).ToList();
	}

	// The champions the side picked (not what they summon), by name.
	public List<string> GetPicks(TeamType team) {
		return FindChampions(c => c.Team == team && c.Link == LinkType.None).Select(c => c.Info.Name).ToList();
	}

	public Champion GetChampion(int id) {
		return Champions.Find(c => c.ID == id);
	}

	public int FramePerSecond => Config.Setting.FramePerSecond;

	// Ten seconds after regulation the dead stay dead and every hit counts double.
	public bool SuddenDeath => Frame >= Length + FramePerSecond * 10;

	public int GetDealing(TeamType team) {
		return Champions.Where(c => c.Team == team).Sum(c => c.Stat.Dealing);
	}

	List<IGameEvent> FrameEvents;

	/// <summary>
	/// Advances the game by one frame (movement, actions, deaths, respawns, the clock and the end)
	/// and returns what the frame looks like.
	/// </summary>
	public GameFrameData Step() {
		var data = new GameFrameData();
		FrameEvents = data.Events;
		try {
			if (Frame == 0) Start();
			Frame++;
			foreach (var champion in Champions) Act(champion);
			CheckEnd();
		} catch (Exception e) {
			// A watched game must still end: the lead so far decides.
			Debug.LogException(e);
			End(BlueScore > RedScore ? TeamType.Blue : TeamType.Red);
		}
		data.Frame = Frame;
		data.BlueScore = BlueScore;
		data.RedScore = RedScore;
		data.IsEnd = IsEnd;
		data.Winner = Winner;
		foreach (var c in Champions) {
			data.Entities.Add(new EntityFrame {
				ID = c.ID, Name = c.Info.Name, Team = c.Team, X = c.Position.x, Y = c.Position.y, Hp = c.Hp,
				Action = c.Doing ? c.DoingName : "", ActionTime = c.Doing ? (c.DoingFrame - c.DoingStart) / (float) FramePerSecond : -1,
				Dealing = c.Stat.Dealing, Damaged = c.Stat.Damaged, Healing = c.Stat.Healing, Kill = c.Stat.Kill, Death = c.Stat.Death, Assist = c.Stat.Assist,
			});
		}
		return data;
	}

	/// <summary>
	/// The rule is applied, then each champion takes its athlete's numbers (stats, experience with
	/// the champion, condition, traits, items and the requests made before the set) and its start.
	/// </summary>
	void Start() {
		Rule.Apply(this);
		foreach (var team in new[] { TeamType.Blue, TeamType.Red }) {
			var side = FindChampions(c => c.Team == team);
			for (var i = 0; i < side.Count; i++) {
				var c = side[i];
				var athlete = c.Athlete.Athlete;
				c.MaxHp = c.Hp = c.GetPatch().MaxHp;
				var check = new PropertyCheckData {
					IsInGame = true, IsLastSet = Set == WinMatch * 2 - 1, IsChange = c.IsChange, NeedWin = WinMatch,
					Hp = c.Hp, MaxHp = c.MaxHp, Team = team, Champ = c.InfoIndex, Condition = athlete.Condition,
				};
				int attack = c.Athlete.Attack, defence = c.Athlete.Defence, condition = athlete.Condition;
				foreach (var property in athlete.Properties) {
					attack += property.GetAttack(check);
					defence += property.GetDefence(check);
					condition += property.GetConditionEffect(check);
					var buff = property.GetBuff(check);
					c.Buff.AttackSpeed += buff.AttackSpeed;
					c.Buff.SkillSpeed += buff.SkillSpeed;
					c.Buff.MoveSpeed += buff.MoveSpeed;
					c.Buff.DefenceIgnore += buff.DefenceIgnore;
				}
				c.Buff.AttackSpeed += athlete.AttackSpeed;
				c.Buff.SkillSpeed += athlete.SkillSpeed;
				c.Vamp = athlete.Vamp;
				c.Thorn = athlete.HasProperty<AthleteThornProperty>();
				c.Breaker = athlete.Properties.OfType<AthleteTargetProperty>().FirstOrDefault()?.CreateEnemyBreaker(Rand)
					?? new ActionTargetBreaker(ActionTargetPolicy.Nearest, Rand);
				var exp = athlete.GetExp(c.Info.Name);
				var request = Request(athlete, c.Info.Name);
				c.Power = Mathf.Max(10, 100 + (4 * (attack + exp) + condition / 2) * AthletePower / 100 + request);
				c.Guard = Mathf.Max(10, 100 + (4 * defence + 2 * exp + condition / 2) * AthletePower / 100 + request);
				c.Spawn = c.Position = new Vector2Int(team == TeamType.Blue ? 60 : Width - 60, Height * (i + 1) / (side.Count + 1));
				// The first ultimate is ready halfway through its time.
				var ult = c.Info.GetAction("Ult");
				if (ult) c.UltReady = Frames(ult.Delay / 2, c.Buff.SkillSpeed);
			}
		}
	}

	// An athlete whose request before the set was met plays better, one who was refused worse.
	int Request(Athlete athlete, string champion) {
		var bonus = 0;
		foreach (var e in Events.OfType<IAthleteTargetGameEvent>().Where(e => e.Target == athlete)) {
			var met = e is GamePickBonusEvent pick ? pick.Champ == champion
				: e is GameBanEvent ban && (BlueBan.Contains(ban.Champ) || RedBan.Contains(ban.Champ));
			bonus += met ? 10 : -5;
		}
		return bonus;
	}

	void Act(Champion c) {
		if (c.IsDead) {
			if (!SuddenDeath && Frame >= c.RespawnAt) Respawn(c);
			return;
		}
		if (Frame < c.StaggerEnd) return;
		if (c.Doing) {
			if (Frame >= c.DoingFrame) Hit(c);
			return;
		}
		var enemies = FindChampions(e => e.Team != c.Team && !e.IsDead);
		if (enemies.Count == 0) return;
		if (c.Target == null || c.Target.IsDead || Frame % FramePerSecond == 0) c.Target = ChooseTarget(c, enemies);
		var target = c.Target;
		var distance = c.Distance(target);
		var ult = c.Info.GetAction("Ult");
		if (ult && Frame >= c.UltReady && distance <= c.Range(ult) && WantUlt(c, target)) {
			Begin(c, ult, "Ult", c.Buff.SkillSpeed);
			c.UltCast = Frame;
			c.UltReady = Frame + Frames(ult.Delay, c.Buff.SkillSpeed);
			return;
		}
		var skill = c.Info.GetAction("Skill");
		if (skill && Frame >= c.SkillReady && distance <= c.Range(skill)) {
			Begin(c, skill, "Skill", c.Buff.SkillSpeed);
			c.SkillReady = Frame + Frames(skill.Delay + c.Patch.SkillCool, c.Buff.SkillSpeed);
			return;
		}
		var attack = c.NextAttack();
		if (distance > c.Range(attack)) {
			MoveTo(c, target.Position, distance - c.Range(attack));
		} else if (Frame >= c.AttackReady) {
			Begin(c, attack, "BaseAttack", c.Buff.AttackSpeed);
			c.Combo++;
		}
	}

	// Frames of an action sped up by a buff in percent.
	static int Frames(int frames, int speed) {
		return Mathf.Max(0, frames * 100 / Mathf.Max(10, 100 + speed));
	}

	void Begin(Champion c, Action action, string name, int speed) {
		c.Doing = action;
		c.DoingName = name;
		c.DoingStart = Frame;
		c.DoingFrame = Frame + Mathf.Max(1, Frames(action.EndFrame, speed));
	}

	/// <summary>
	/// Close keeps the team on the enemy nearest to it; otherwise the athlete's own way of
	/// choosing (its trait) decides.
	/// </summary>
	Champion ChooseTarget(Champion c, List<Champion> enemies) {
		if (GetStrategy(c.Team).Distance == StrategyAllyDistance.Close) {
			var allies = FindChampions(a => a.Team == c.Team && !a.IsDead);
			var center = new Vector2Int((int) allies.Average(a => a.Position.x), (int) allies.Average(a => a.Position.y));
			return enemies.OrderBy(e => (e.Position.x - center.x) * (e.Position.x - center.x) + (e.Position.y - center.y) * (e.Position.y - center.y)).First();
		}
		return c.Breaker.Select(enemies, e => c.Distance(e), e => e.Hp, e => Frame - e.AliveSince);
	}

	/// <summary>
	/// The team's plan for ultimates: Late holds one until the target or the caster is worn down;
	/// Together waits (two seconds at most) to follow an ally's, Apart keeps off a staggered target
	/// and an ally's.
	/// </summary>
	bool WantUlt(Champion c, Champion target) {
		var strategy = GetStrategy(c.Team);
		if (strategy.Timing == StrategyUltTiming.Late && target.Hp * 10 > target.MaxHp * 6 && c.Hp * 10 > c.MaxHp * 4) return false;
		var allyCast = Champions.Any(a => a != c && a.Team == c.Team && a.UltCast >= 0 && Frame - a.UltCast <= FramePerSecond);
		switch (strategy.Combo) {
			case StrategyUltCombo.Together: return allyCast || Frame >= c.UltReady + FramePerSecond * 2;
			case StrategyUltCombo.Apart: return !allyCast && Frame >= target.StaggerEnd;
			default: return true;
		}
	}

	void MoveTo(Champion c, Vector2Int to, float need) {
		var from = new Vector2(c.Position.x, c.Position.y);
		var way = new Vector2(to.x, to.y) - from;
		var length = way.magnitude;
		if (length <= 0) return;
		var next = from + way * (Mathf.Min(c.Move, Mathf.Max(1, need)) / length);
		c.Position = new Vector2Int(Mathf.RoundToInt(next.x), Mathf.RoundToInt(next.y));
	}

	/// <summary>
	/// The action lands if its target is still near: damage by the champion's attack (or magic) and
	/// its athlete's power, against the target's defence and guard. A skill or an ultimate staggers
	/// the target; an ultimate hits a worn-down or (in a Together combo) staggered target harder.
	/// A priest's action also heals the most hurt ally in its range as much as it took off the target.
	/// </summary>
	void Hit(Champion c) {
		var action = c.Doing;
		var isSkill = c.DoingName != "BaseAttack";
		var name = c.DoingName;
		c.Doing = null;
		if (!isSkill) c.AttackReady = Frame + Frames(action.Delay + c.Patch.AttackSpeed, c.Buff.AttackSpeed);
		var t = c.Target;
		if (t == null || t.IsDead || c.Distance(t) > c.Range(action) + c.Move * 2) return;
		var stat = c.GetPatch();
		var strategy = GetStrategy(c.Team);
		var raw = (action.IsMagic ? stat.Magic : stat.Attack) * action.Power / 100f * c.Power / 100f;
		if (name == "Ult") {
			if (t.Hp * 2 < t.MaxHp) raw *= 1.25f;
			if (strategy.Combo == StrategyUltCombo.Together && Frame < t.StaggerEnd) raw *= 1.25f;
		}
		if (isSkill) {
			t.StaggerEnd = Frame + FramePerSecond / 3;
			t.Doing = null;
		}
		if (strategy.Distance == StrategyAllyDistance.Far && !Champions.Any(a => a != c && a.Team == c.Team && !a.IsDead && a.Distance(c) < 150)) raw *= 1.1f;
		if (GetStrategy(t.Team).Distance == StrategyAllyDistance.Close && Champions.Any(a => a != t && a.Team == t.Team && !a.IsDead && a.Distance(t) < 150)) raw *= 0.9f;
		if (SuddenDeath) raw *= 2;
		var defence = Mathf.Max(0, t.GetPatch().Defence) * (100 - c.Buff.DefenceIgnore) / 100f;
		var damage = Mathf.Max(1, Mathf.RoundToInt(raw * DamageScale * 100 / (100 + defence) * 100 / t.Guard * Rand.Range(0.9f, 1.1f)));
		damage = Damage(c, t, damage);
		if (t.Thorn && !isSkill && !c.IsDead) Damage(t, c, Mathf.Max(1, damage / 5));
		if (c.Vamp > 0 && !c.IsDead) c.Hp = Mathf.Min(c.MaxHp, c.Hp + damage * c.Vamp / 100);
		if (c.Info.Category == ChampionCategory.Priest && !c.IsDead) Heal(c, c.Range(action), damage);
	}

	// The ally least in health for its maximum, hurt and within range, gets the amount (up to its
	// maximum); the healer's Healing counts it.
	void Heal(Champion c, int range, int amount) {
		var ally = FindChampions(a => a != c && a.Team == c.Team && !a.IsDead && a.Hp < a.MaxHp && c.Distance(a) <= range)
			.OrderBy(a => a.Hp / (float) a.MaxHp).FirstOrDefault();
		if (ally == null) return;
		amount = Mathf.Min(amount, ally.MaxHp - ally.Hp);
		ally.Hp += amount;
		c.Stat.Healing += amount;
	}

	int Damage(Champion from, Champion to, int damage) {
		damage = Mathf.Min(damage, to.Hp);
		to.Hp -= damage;
		from.Stat.Dealing += damage;
		to.Stat.Damaged += damage;
		to.HitBy[from] = Frame;
		if (to.Hp <= 0) Kill(from, to);
		return damage;
	}

	// Those who hit the victim in its last five seconds get an assist; each death respawns later.
	void Kill(Champion killer, Champion victim) {
		victim.Doing = null;
		victim.Target = null;
		victim.Stat.Death++;
		killer.Stat.Kill++;
		foreach (var hit in victim.HitBy) {
			if (hit.Key != killer && Frame - hit.Value <= FramePerSecond * 5) hit.Key.Stat.Assist++;
		}
		victim.HitBy.Clear();
		victim.RespawnAt = Frame + RespawnTime + FramePerSecond * victim.Stat.Death;
		if (killer.Team == TeamType.Blue) BlueScore++;
		else RedScore++;
		FrameEvents.Add(new KillEvent { Team = killer.Team, Killer = killer.Info.Name, Victim = victim.Info.Name });
		// In sudden death the dead do not come back: the champion leaves the field.
		if (SuddenDeath) FrameEvents.Add(new RemoveEntityEvent { Entity = victim.Info.Name });
	}

	void Respawn(Champion c) {
		c.Hp = c.MaxHp;
		c.Position = c.Spawn;
		c.AliveSince = Frame;
		c.StaggerEnd = 0;
		FrameEvents.Add(new RespawnEvent { Entity = c.Info.Name, X = c.Position.x, Y = c.Position.y });
	}

	/// <summary>
	/// After regulation the lead decides (kills, or the damage dealt by the damage rule); a tie
	/// plays on, and a minute into sudden death the damage dealt decides, a tie going to red.
	/// </summary>
	void CheckEnd() {
		if (Frame < Length) return;
		var lead = ByDamage ? GetDealing(TeamType.Blue) - GetDealing(TeamType.Red) : BlueScore - RedScore;
		if (lead != 0) End(lead > 0 ? TeamType.Blue : TeamType.Red);
		else if (Frame >= Length + FramePerSecond * 70) End(GetDealing(TeamType.Blue) > GetDealing(TeamType.Red) ? TeamType.Blue : TeamType.Red);
	}

	void End(TeamType winner) {
		IsEnd = true;
		Winner = winner;
	}

	/// <summary>
	/// Stores the finished set (teams, scores, bans, picks, winner and each athlete's numbers) as a
	/// GameStat of the match, and returns it.
	/// </summary>
	public GameStat SaveStat(MatchSchedule match, TeamType winTeam, int blueScore, int redScore, List<AthleteMatchStat> stats) {
		var today = Store.Global.Get<TodayData>(0);
		var stat = new GameStat {
			Schedule = match,
			Season = today.Time.Season,
			Day = today.Time.Day,
			Set = Set,
			BlueTeam = BlueTeam,
			RedTeam = RedTeam,
			BlueScore = blueScore,
			RedScore = redScore,
			WinTeam = winTeam,
			BlueBan = new List<string>(BlueBan),
			RedBan = new List<string>(RedBan),
			BluePick = GetPicks(TeamType.Blue),
			RedPick = GetPicks(TeamType.Red),
			ChampStat = stats,
		};
		Store.Global.Add(stat);
		return stat;
	}
}
