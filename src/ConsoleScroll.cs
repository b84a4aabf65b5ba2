/*
 * Scrolls the ScrollRect on this object through its scrollbars, either by Speed per second or to
 * positions given in content units. Vertical offsets count down from the top of the content. SetY
 * and ViewStartY convert between those offsets and the scrollbar value, where 1 is the top.
 * AdjustY uses both to bring a span into view.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsoleScroll : MonoBehaviour
{
    public float Speed;

    public void MoveUp()
    {
        var rect = GetComponent<ScrollRect>();
        if (!rect) return;

        var pageSize = rect.viewport.rect.height;
        var height = rect.content.rect.height - pageSize;

        var v = rect.verticalScrollbar;
        // Speed is divided by the scrollable height: content 1000, viewport 200, Speed 400 and a
        // 0.02 s frame add 400 / 800 × 0.02 = 0.01.
        v.value = Mathf.Clamp(v.value + Speed / height * Time.deltaTime, 0.0f, 1.0f);
    }

    public void MoveDown()
    {
        var rect = GetComponent<ScrollRect>();
        if (!rect) return;

        var pageSize = rect.viewport.rect.height;
        var height = rect.content.rect.height - pageSize;

        var v = rect.verticalScrollbar;
        v.value = Mathf.Clamp(v.value - Speed / height * Time.deltaTime, 0.0f, 1.0f);
    }

    public void MoveToEnd()
    {
        var rect = GetComponent<ScrollRect>();
        if (!rect) return;

        var v = rect.verticalScrollbar;
        v.value = 0;
    }

    public void MoveLeft()
    {
        var rect = GetComponent<ScrollRect>();
        if (!rect) return;

        var v = rect.horizontalScrollbar;
        // Horizontal moves use Speed directly as a scrollbar fraction per second.
        v.value = Mathf.Clamp(v.value - Speed * Time.deltaTime, 0.0f, 1.0f);
    }

    public void MoveRight()
    {
        var rect = GetComponent<ScrollRect>();
        if (!rect) return;

        var v = rect.horizontalScrollbar;
        v.value = Mathf.Clamp(v.value + Speed * Time.deltaTime, 0.0f, 1.0f);
    }

    public void SetX(float x)
    {
        var rect = GetComponent<ScrollRect>();
        if (!rect)
            return;

        var pageSize = rect.viewport.rect.width;
        var width = rect.content.rect.width - pageSize;

        var c = Mathf.Clamp(x / width, 0.0f, 1.0f);
        rect.horizontalScrollbar.value = c;
    }

    public void SetY(float y)
    {
        var rect = GetComponent<ScrollRect>();
        if (!rect)
            return;

        var pageSize = rect.viewport.rect.height;
        var height = rect.content.rect.height - pageSize;

        var c = Mathf.Clamp(y / height, 0.0f, 1.0f);
        rect.verticalScrollbar.value = 1 - c;
    }

    public float ViewStartY()
    {
        var rect = GetComponent<ScrollRect>();

        var pageSize = rect.viewport.rect.height;
        var height = rect.content.rect.height - pageSize;
        return (1 - rect.verticalScrollbar.value) * height;
    }

    public void AdjustY(float startY, float endY)
    {
        var rect = GetComponent<ScrollRect>();
        var startV = ViewStartY();
        var endV = startV + rect.viewport.rect.height;
        if (startY < startV)
        {
            SetY(startY);
        }
        else if (endV < endY)
        {
            // With a view of 100..300 and a span of 250..350, this gives SetY(min(250, 150)) =
            // 150, which lines up the span's bottom with the view's bottom; a span above the view
            // is aligned to the top instead.
            SetY(Mathf.Min(startY, endY - rect.viewport.rect.height));
        }
    }
}
