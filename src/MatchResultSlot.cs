/*
 * Fills one match result row with the score as blue then red, each side's bans and picks, a crown
 * on the winner, and round and set text.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchResultSlot : MonoBehaviour
{
    public MatchResultTeamSide Blue;
    public MatchResultTeamSide Red;
    public Text Score;
    public Text Info;
    public GameObject BlueCrown;
    public GameObject RedCrown;

    public void Init(GameStat stat, TeamInfo focusTeam)
    {
        Score.text = $"{stat.BlueScore} : {stat.RedScore}";

        // Each side gets a flag when it equals the focus team.
        Blue.Init(stat.BlueTeam, stat.BlueBan, stat.BluePick, focusTeam == stat.BlueTeam);
        Red.Init(stat.RedTeam, stat.RedBan, stat.RedPick, focusTeam == stat.RedTeam);

        BlueCrown.SetActive(stat.WinTeam == TeamType.Blue);
        RedCrown.SetActive(stat.WinTeam == TeamType.Red);

        Info.text = $"Round {stat.Day}\nSET {stat.Set}";
    }
}
