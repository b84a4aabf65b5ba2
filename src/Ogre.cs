/*
 * A Champion subclass that reads its move speed from GetPatch on each access and fixes its speed
 * multiplier at zero.
 */
using UnityEngine;
using Newtonsoft.Json;

public class Ogre : Champion
{
    public override int MoveSpeed { get { return GetPatch().MoveSpeed; } }

    public override int MoveSpeedMult { get { return 0; } }

    public Ogre(Game game, ChampionInfo info, TeamType team, PatchData patch, LinkType link = LinkType.None) :
        base(game, info, team, patch, link)
    {

    }

    /// <summary>
    /// Same as the first constructor, but also forwards a grid position to the base.
    /// </summary>
    public Ogre(Game game, ChampionInfo info, TeamType team, Vector2Int position, PatchData patch, LinkType link = LinkType.None) :
        base(game, info, team, position, patch, link)
    {

    }
}
