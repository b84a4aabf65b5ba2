/*
 * Two sprite lists for team logos, one of symbols and one of backgrounds.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (fileName = "TeamLogoConfig", menuName = "Config/TeamLogoConfig")]
public class TeamLogoConfig : ScriptableObject {
    public List<Sprite> Symbol;
    public List<Sprite> Background;
}
