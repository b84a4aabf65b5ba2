using UnityEngine;

/// <summary>A coach of the waiting room: its hair is that of the coach of team Team.</summary>
public class CoachHairMover : MonoBehaviour
{
    public HairConfig HairConfig;
    public SpriteRenderer Hair;
    public int Team = -1;

    void Update()
    {
        var team = Team >= 0 ? Store.Global.Get<TeamInfo>(Team) : null;
        if (team != null) Hair.sprite = HairConfig.Hairs[team.Hair];
    }
}
