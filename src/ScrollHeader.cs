/*
 * Each frame, sets this RectTransform's width to the width of Rect's content and keeps its own
 * height.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollHeader : MonoBehaviour
{
    public ScrollRect Rect;
    void Update()
    {
        var rect = GetComponent<RectTransform>();

        rect.sizeDelta = new Vector2(Rect.content.rect.width, rect.sizeDelta.y);
    }
}
