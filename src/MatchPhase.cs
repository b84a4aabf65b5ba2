/// <summary>Where a match stands, in the order a set goes through them.</summary>
public enum MatchPhase {
	Tutorial,
	Select,
	WaitBanPick,
	BanPick,
	Ready,
	InMatch,
	EndMatch,
	LockerRoom,
}
