using UnityEngine;

/// <summary>Draws the line from the card chosen for a swap to the card under the cursor.</summary>
public class SwapLine : MonoBehaviour
{
    public RectTransform Line;

    public void Render(MatchAthleteSlot from, MatchAthleteSlot to)
    {
        bool show = from && to && from != to;
        Line.gameObject.SetActive(show);
        if (!show) return;
        Vector2 a = from.transform.position;
        Vector2 b = to.transform.position;
        Line.position = Vector2.Lerp(a, b, 0.5f);
        Line.sizeDelta = new Vector2(Line.sizeDelta.x, Vector2.Distance(a, b));
    }
}
