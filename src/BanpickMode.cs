/// <summary>
/// Names the draft rule with no fearless restriction as "banpick off" (UsingChampPopup compares
/// BanpickModeData.Mode against it).
/// </summary>
public static class BanpickMode
{
	public const FearlessMode Off = FearlessMode.None;
}
