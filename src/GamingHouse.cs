using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The team's house on the hub, with its places (desks, vases, ...) and athletes; MoveToStadium
/// fades the screen out, then runs the callback.
/// </summary>
public class GamingHouse : MonoBehaviour
{
    public Image Fade;
    public float FadeTime = 1;

    public void MoveToStadium(System.Action done)
    {
        StartCoroutine(MoveRoutine(done));
    }

    IEnumerator MoveRoutine(System.Action done)
    {
        Fade.gameObject.SetActive(true);
        yield return UIAnimations.Ease(0, 1, EasingFunction.Ease.Linear, FadeTime, a => Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, a));
        done();
    }
}

/// <summary>An athlete of the house (its sprite and animator play at the house's places).</summary>
public class GamingHouseAthlete : MonoBehaviour
{
}

/// <summary>A place in the house an athlete walks to; X is where it stands.</summary>
public class HousePlace : MonoBehaviour
{
    public virtual int X
    {
        get { return Mathf.RoundToInt(transform.localPosition.x); }
    }
}
