/*
 * A vertical list in a ScrollRect whose rows are stacked with ListAutoPosition links, each row's
 * Up pointing at the previous row. AddObject appends a row below the last one and grows the
 * content. Update recomputes the content height from the rows' actual bottoms and scrolls to keep
 * the selected row in view. Reorder relinks rows after List is changed by hand, and Clear destroys
 * every row and returns to the top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ListView : ConsoleScroll
{
    public List<GameObject> List = new List<GameObject>();
    /// <summary>
    /// Running content height in units; the next row is placed at -LastY.
    /// </summary>
    float LastY = 0f;
    public bool NoHeightUpdate = false;

    public void Clear()
    {
        foreach (var row in List)
        {
            Destroy(row);
        }
        List.Clear();
        SetY(0);
        LastY = 0;
    }

    public void Reorder()
    {
        for (int i = 0; i < List.Count; ++i)
        {
            var pos = List[i].GetComponent<ListAutoPosition>();
            if (pos)
            {
                if (i == 0)
                {
                    pos.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                    pos.Up = null;
                }
                else
                {
                    pos.Up = List[i - 1].GetComponent<RectTransform>();
                }
            }
        }
    }

    public GameObject AddObject(GameObject slotPrefab)
    {
        var obj = Instantiate(slotPrefab);
        var content = GetComponent<ScrollRect>().content;
        var objRect = obj.GetComponent<RectTransform>();
        objRect.SetParent(content, false);
        objRect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        objRect.anchoredPosition = new Vector2(0, -LastY);

        var pos = obj.GetComponent<ListAutoPosition>();
        if (pos && List.Count > 0)
        {
            pos.Up = List[List.Count - 1].GetComponent<RectTransform>();
        }

        List.Add(obj);
        LastY += obj.GetComponent<RectTransform>().rect.height;
        content.sizeDelta = new Vector2(content.sizeDelta.x, LastY);

        return obj;
    }

    GameObject LastSelected;
    public delegate bool AdjustChecker(GameObject obj);
    /// <summary>
    /// When set, the last row it accepts counts as selected, in place of the EventSystem's current
    /// selection.
    /// </summary>
    public AdjustChecker Checker = null;

    void Update()
    {
        if (NoHeightUpdate)
        {
            return;
        }

        int height = 0;
        var content = GetComponent<ScrollRect>().content;
        GameObject selected = null;

        foreach (var row in List)
        {
            var objRect = row.GetComponent<RectTransform>();
            // This is a row's bottom edge: anchoredPosition.y of -120 and height 40 give 160, and
            // the maximum over all rows becomes the content height.
            var h = -objRect.anchoredPosition.y + objRect.rect.height;
            height = Mathf.Max(height, (int)h);

            if (Checker == null && EventSystem.current.currentSelectedGameObject != row)
            {
                continue;
            }

            if (Checker == null || Checker(row))
            {
                selected = row;
            }
        }

        LastY = height;
        content.sizeDelta = new Vector2(content.sizeDelta.x, LastY);

        // Scrolls only when the selected row changes, not on every frame it stays selected.
        if (selected != LastSelected && selected != null)
        {
            var objRect = selected.GetComponent<RectTransform>();
            var endY = -objRect.anchoredPosition.y + objRect.rect.height;
            AdjustY(-objRect.anchoredPosition.y, endY);
            LastSelected = selected;
        }
    }
}
