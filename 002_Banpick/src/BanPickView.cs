using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The draft screen: a slot per champion of the patch, the turns of the ban/pick rule in order.
/// On the player's turn the chosen slot is banned or picked; on the AI's turn MatchHandler's
/// AutoBan/AutoPick chooses. Each move goes to MatchHandler (BanChampion, SelectChampion); when the
/// last pick is made MatchHandler.InitMatch starts the swap phase.
/// </summary>
public class BanPickView : MonoBehaviour {
	public MatchHandler Handler;
	public Transform SlotContainer;
	public GameObject SlotPrefab;
	public I18nLabel TurnLabel;
	public BanPickState State = BanPickState.Wait;

	public readonly List<BanPickSlot> Slots = new List<BanPickSlot>();
	protected MatchSchedule Schedule;
	protected TeamType MyTeam;
	// The rule's turns (whose, moves left, is it a pick) and how many moves were made.
	protected List<(TeamType, int, bool)> Turns;
	protected int Turn;

	/// <summary>Makes the slots of the champions open at the patch and resets the turns of the rule.</summary>
	public void Init(MatchSchedule schedule, int banpickRule, int patch, TeamType myTeam) {
		throw new NotImplementedException();
	}

	/// <summary>Moves to the next turn: the player's turn waits for a slot, the AI's is searched.</summary>
	public void ChangeState() {
		throw new NotImplementedException();
	}

	/// <summary>The player (by index) chose the slot on their turn.</summary>
	public void Select(int playerIndex, BanPickSlot slot) {
		throw new NotImplementedException();
	}

	/// <summary>Shows the champion as banned.</summary>
	public void ApplyBan(EntityViewInfo info) {
		var slot = Slots.Find(s => s.Info.Name == info.Name);
		if (slot) StartCoroutine(slot.BanRoutine());
	}
}
