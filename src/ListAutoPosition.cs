/*
 * Every frame, places this RectTransform just below Up and/or just right of Left, using their
 * anchored positions and rect sizes. For example, Up at y = -40 with height 30 puts this object at
 * y = -70.
 */
using UnityEngine;

public class ListAutoPosition : MonoBehaviour
{
    public RectTransform Up;
    public RectTransform Left;

    public void Update()
    {
        var self = GetComponent<RectTransform>();
        if (Up)
        {
            self.anchoredPosition = new Vector2(self.anchoredPosition.x, Up.anchoredPosition.y - Up.rect.height);
        }

        if (Left)
        {
            self.anchoredPosition = new Vector2(Left.anchoredPosition.x + Left.rect.width, self.anchoredPosition.y);
        }
    }
}
