using UnityEngine;
using UnityEngine.UI;

/// <summary>Shows an athlete's name and main stats; panels that show more derive from it.</summary>
public class AthleteInfoSlot : MonoBehaviour
{
    public I18nLabel Name;
    public Text Attack;
    public Text Defence;
    public Text Age;

    protected Athlete Athlete;

    public virtual void Init(Athlete athlete)
    {
        Athlete = athlete;
        gameObject.SetActive(true);
        Name.text = athlete.Name;
        Attack.text = $"{athlete.Attack}";
        Defence.text = $"{athlete.Defence}";
        Age.text = $"{athlete.Age}";
    }
}
