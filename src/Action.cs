using System;
using System.Collections.Generic;

/// <summary>
/// One action of a champion ("BaseAttack", "Skill", ...): it plays for EndFrame frames and can be
/// used again Delay frames later; Power is its damage in percent of the champion's attack (or
/// magic), within Range. A missing action reads as false.
/// Note: this global type hides System.Action in files that use the bare name.
/// </summary>
[Serializable]
public class Action {
	public string Name;
	public int EndFrame;
	public int Delay;
	public int Range;
	public int Power = 100;
	public bool IsMagic;

	public static implicit operator bool(Action action) {
		return action != null;
	}
}

/// <summary>An action that is one of several, taken in turn (a combo of base attacks).</summary>
[Serializable]
public class ActionSwitch : Action {
	public List<Action> Actions = new List<Action>();
}
