using UnityEngine;
using UnityEngine.UI;

/// <summary>The state a draft is in: whose move it is about.</summary>
public enum BanPickState
{
    Wait,
    Ban,
    Pick,
    End
}

/// <summary>A champion's slot: its face and name from the champion's view info; selecting it is up to the slot kind.</summary>
public abstract class ChampionInfoSlot : MonoBehaviour
{
    public EntityViewInfo Info;
    public Image Face;
    public Text Name;

    public void Init(EntityViewInfo info)
    {
        Info = info;
        Name.text = info.Name;
        Face.sprite = info.Face;
    }

    public abstract void OnSelect();
}
