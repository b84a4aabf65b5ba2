using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The 1v1's athlete draft (SingleMatchDraftScene): the two players take the athletes of the pool
/// SingleMatchLobby made (the athletes of no team) in turn, the host first, through the server, until
/// the pool is empty; then both play the match with those teams in MatchScene.
/// </summary>
public class SingleMatchDraft : MonoBehaviour
{
    public string MatchScene = "MatchScene";

    // The athletes left in the pool, each team's athletes, and whose turn it is.
    public Text Pool;
    public Text BlueTeam;
    public Text RedTeam;
    public I18nLabel Turn;

    static List<Athlete> Left => Store.Global.GetAll<Athlete>().Where(a => a.Team == null).ToList();

    // Team 0 (the host) takes the first athlete, team 1 the second, and so on.
    static int TurnOf => (Store.Global.Get<TeamInfo>(0).Athletes.Count + Store.Global.Get<TeamInfo>(1).Athletes.Count) % 2;

    static string Line(Athlete athlete) => string.Format("{0} {1} {2}/{3}", athlete.ID, I18n.Info.Table.Get(athlete.Name), athlete.Attack, athlete.Defence);

    static string Lines(TeamInfo team) => string.Join("\n", new[] { team.Name }.Concat(team.Athletes.Select(Line)));

    void Update()
    {
        Pool.text = string.Join("\n", Left.Select(Line));
        BlueTeam.text = Lines(Store.Global.Get<TeamInfo>(0));
        RedTeam.text = Lines(Store.Global.Get<TeamInfo>(1));
        Turn.text = "multiplayer.1v1.draft.turn";
        Turn.SetBuildParam(new Dictionary<string, string> { { "team", Store.Global.Get<TeamInfo>(TurnOf).Name } });
    }

    // The player takes the athlete on the player's turn: the server takes the pick.
    public void Pick(Athlete athlete)
    {
        NetworkHandler.Instance.SendToServer(new AthleteSelectPacket { Selected = new List<int> { athlete.ID } });
    }

    // The server, in the draft: a pick counts from the player whose turn it is, of an athlete still in
    // the pool; both players see it (TeamInfo.AddAthlete sends the team). The last one starts the match.
    [SubscribePacket]
    public static void OnAthleteSelect(AthleteSelectPacket packet)
    {
        var draft = FindObjectOfType<SingleMatchDraft>();
        if (NetworkHandler.Instance.State != NetworkConnectState.Server || !draft)
        {
            return;
        }
        var left = Left;
        var athlete = left.Find(a => a.ID == packet.Selected[0]);
        if (athlete == null || packet.PlayerIndex != TurnOf)
        {
            return;
        }
        Store.Global.Get<TeamInfo>(packet.PlayerIndex).AddAthlete(athlete);
        athlete.ChangeBelong(AthleteBelong.FirstTeam);
        if (left.Count == 1)
        {
            NetworkHandler.Instance.SendToPlayer(1, new ChangeScenePacket { SceneName = draft.MatchScene });
            SceneManager.LoadScene(draft.MatchScene);
        }
    }
}
