/*
 * Two inspector-set lists for news, one of prefabs and one of sprites.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (fileName = "NewsConfig", menuName = "Config/NewsConfig")]
public class NewsConfig : ScriptableObject {
    public List<GameObject> NewsByType;
    public List<Sprite> IconByType;
}
