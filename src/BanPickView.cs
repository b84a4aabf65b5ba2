using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Banpick;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The draft screen: a slot per champion of the patch, the turns of the ban/pick rule in order.
/// On the player's turn the chosen slot is banned or picked; on the AI's turn MatchHandler's
/// AutoBan/AutoPick chooses, as it does for the player whose time per turn (GamePlusData.BanpickTime)
/// runs out. Each move goes to MatchHandler (BanChampion, SelectChampion); when the
/// last pick is made MatchHandler.InitMatch starts the swap phase.
/// </summary>
public class BanPickView : MonoBehaviour {
	public MatchHandler Handler;
	public Transform SlotContainer;
	public GameObject SlotPrefab;
	public I18nLabel TurnLabel;
	public BanPickState State = BanPickState.Wait;

	public readonly List<BanPickSlot> Slots = new List<BanPickSlot>();
	protected TeamType MyTeam;
	// The rule's turns (whose, moves left, is it a pick) and how many moves were made.
	protected List<(TeamType, int, bool)> Turns;
	protected int Turn;
	// How many champions each side has picked: its next pick goes to that athlete.
	readonly Dictionary<TeamType, int> Picks = new Dictionary<TeamType, int>();
	// The time per turn (0: no limit) and the seconds left of this turn.
	int TurnSeconds;
	float TimeLeft;

	/// <summary>Makes the slots of the champions open at the patch and resets the turns of the rule.</summary>
	public void Init(MatchSchedule schedule, int banpickRule, int patch, TeamType myTeam) {
		MyTeam = myTeam;
		Turns = BanpickUtil.GetTurns(banpickRule);
		Turn = 0;
		Picks[TeamType.Blue] = Picks[TeamType.Red] = 0;
		State = BanPickState.Wait;
		foreach (var old in Slots) {
			Destroy(old.gameObject);
		}
		Slots.Clear();
		var champions = Handler.Config.Game.GetChampionsByPatch(patch);
		foreach (var champion in champions) {
			var slot = Instantiate(SlotPrefab, SlotContainer).GetComponent<BanPickSlot>();
			slot.Init(this, Handler.Config.GetEntityViewInfo(champion.Name), myTeam);
			slot.GetComponent<Button>().onClick.AddListener(slot.OnSelect);
			Slots.Add(slot);
		}
		var today = Store.Global.Get<TodayData>(0);
		var ev = schedule?.EventMatch;
		foreach (var slot in Slots.Where(s => s.Info.Name == today.GlobalBan
			|| ev?.Type == EventMatchType.CategoryBan && Handler.Config.Game.GetChampionByName(s.Info.Name).Category == ev.Category)) {
			slot.BanSlot();
		}
		MarkFearless();
	}

	// The champions the fearless rule takes away for this set (as MatchHandler bans them for the AI).
	void MarkFearless() {
		var mode = Store.Global.Get<BanpickModeData>(0);
		if (mode == null || mode.Mode == FearlessMode.None) return;
		var mine = Handler.Team1.ID == NetworkHandler.PlayerIndex ? Handler.Team1Picks : Handler.Team2Picks;
		var theirs = Handler.Team1.ID == NetworkHandler.PlayerIndex ? Handler.Team2Picks : Handler.Team1Picks;
		for (var i = Mathf.Max(0, Handler.NowSet - 1 - mode.ApplyRound); i < Handler.NowSet - 1; i++) {
			foreach (var slot in Slots) {
				if (mode.Mode == FearlessMode.Hard) {
					if (mine[i].Contains(slot.Info.Name) || theirs[i].Contains(slot.Info.Name)) slot.FearlessBanSlot();
				} else if (mine[i].Contains(slot.Info.Name)) {
					slot.FearlessMyBanSlot(MyTeam);
				} else if (theirs[i].Contains(slot.Info.Name)) {
					slot.FearlessEnemyBanSlot(MyTeam.Enemy());
				}
			}
		}
	}

	/// <summary>Moves to the next turn: the player's turn waits for a slot, the AI's is searched.</summary>
	public void ChangeState() {
		var (team, left, isPick) = Turns[Turn];
		// The panel takes the local player's clicks on that player's turns only.
		GetComponent<CanvasGroup>().interactable = left > 0 && team == MyTeam;
		TurnSeconds = Store.Global.Get<GamePlusData>(0)?.BanpickTime ?? 0;
		TimeLeft = TurnSeconds;
		if (left == 0) {
			Handler.HeadPanel.ShowTime(null);
			State = BanPickState.End;
			TurnLabel.text = "match.banpick.end";
			Handler.InitMatch();
			return;
		}
		State = isPick ? BanPickState.Pick : BanPickState.Ban;
		TurnLabel.text = isPick ? "match.banpick.pick" : "match.banpick.ban";
		TurnLabel.SetBuildParam(new Dictionary<string, string> { { "team", (team == TeamType.Blue ? Handler.BlueTeam : Handler.RedTeam).Name } });
		if (team != MyTeam && !NetworkHandler.Instance.State.IsInGame()) {
			StartCoroutine(AutoRoutine(team, isPick));
		}
	}

	// The turn's clock: the header shows the seconds left (in a network game as the server counts
	// them, and the server moves for the side whose time runs out); when the local player's time
	// runs out, the AI chooses for that player.
	void Update() {
		if (TurnSeconds == 0 || State != BanPickState.Ban && State != BanPickState.Pick) return;
		TimeLeft -= Time.deltaTime;
		var network = NetworkHandler.Instance.State.IsInGame();
		Handler.HeadPanel.ShowTime(network ? Handler.MultiTime : Mathf.Max(0, Mathf.CeilToInt(TimeLeft)));
		var (team, _, isPick) = Turns[Turn];
		if (TimeLeft > 0 || team != MyTeam || network) return;
		State = BanPickState.Wait;
		GetComponent<CanvasGroup>().interactable = false;
		StartCoroutine(AutoRoutine(team, isPick));
	}

	IEnumerator AutoRoutine(TeamType team, bool isPick) {
		var task = isPick ? Handler.AutoPick(team) : Handler.AutoBan(team);
		yield return new WaitUntil(() => task.IsCompleted);
		Apply(team, task.Result);
	}

	/// <summary>The player (by index) chose the slot on their turn.</summary>
	public void Select(int playerIndex, BanPickSlot slot) {
		if (State != BanPickState.Ban && State != BanPickState.Pick) return;
		var team = Handler.BlueTeam.ID == playerIndex ? TeamType.Blue : TeamType.Red;
		if (Turns[Turn].Item1 != team) return;
		// In a network game the server takes the move and hands it to both players (OnBanPick).
		if (NetworkHandler.Instance.State.IsInGame()) {
			NetworkHandler.Instance.SendToServer(new BanPickRequestPacket { ChampionID = slot.Info.Name, Step = Turn });
			return;
		}
		Apply(team, slot.Info.Name);
	}

	/// <summary>A move of the network game's draft, as the server took it.</summary>
	[SubscribePacket]
	public static void OnBanPick(OnBanPickPacket packet) {
		var view = FindObjectOfType<BanPickView>();
		view.Apply(view.Handler.BlueTeam.ID == packet.Team ? TeamType.Blue : TeamType.Red, packet.ChampionID);
	}

	/// <summary>
	/// A click on the named champion's slot: its button calls OnSelect, unless the panel (or the
	/// slot) takes no clicks.
	/// </summary>
	public void Choose(string champion) {
		Slots.Find(s => s.Info.Name == champion)?.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	// The move is made; the next turn comes once its slot has played its animation.
	void Apply(TeamType team, string champion) {
		var isPick = Turns[Turn].Item3;
		State = BanPickState.Wait;
		Turn++;
		if (isPick) {
			var order = Picks[team]++;
			Handler.SelectChampion(team, order, champion);
			var slot = Slots.Find(s => s.Info.Name == champion);
			StartCoroutine(team == TeamType.Blue ? slot.BluePickRoutine(order + 1) : slot.RedPickRoutine(order + 1));
		} else {
			Handler.BanChampion(team, champion);
		}
		StartCoroutine(NextRoutine());
	}

	IEnumerator NextRoutine() {
		yield return new WaitForSeconds(1f);
		ChangeState();
	}

	/// <summary>Shows the champion as banned.</summary>
	public void ApplyBan(EntityViewInfo info) {
		var slot = Slots.Find(s => s.Info.Name == info.Name);
		if (slot) StartCoroutine(slot.BanRoutine());
	}
}
