using System;
using System.Collections.Generic;
using UnityEngine;

namespace Samoyed.UI
{
    /// <summary>
    /// A vertical list of items made from a prefab, one per data entry, each filled by the caller's
    /// init; Data holds the items in order. Checker tells which item is selected.
    /// </summary>
    public class UIList : MonoBehaviour
    {
        public RectTransform Content;
        public float Spacing;

        public readonly List<GameObject> Data = new List<GameObject>();
        public Func<GameObject, bool> Checker;

        public int SelectedIndex => Checker == null ? -1 : Data.FindIndex(obj => Checker(obj));

        public GameObject Get(int index)
        {
            return Data[index];
        }

        public void Clear()
        {
            foreach (var obj in Data)
            {
                if (obj) Destroy(obj);
            }
            Data.Clear();
        }

        /// <summary>Replaces the items with one per entry.</summary>
        public void Init<T>(GameObject prefab, System.Action<GameObject, T> init, List<T> data)
        {
            Clear();
            AddDownRange(prefab, init, data);
        }

        /// <summary>Replaces the items with one per entry, keeping the list scrolled to the index.</summary>
        public void UpdateData<T>(GameObject prefab, System.Action<GameObject, T> init, List<T> data, int index)
        {
            Init(prefab, init, data);
            ScrollTo(index);
        }

        /// <summary>Adds an item for the entry at the end of the list.</summary>
        public GameObject AddDown<T>(GameObject prefab, System.Action<GameObject, T> init, T data)
        {
            var obj = Instantiate(prefab);
            obj.transform.SetParent(Content ? Content : transform, false);
            Data.Add(obj);
            init(obj, data);
            return obj;
        }

        public void AddDownRange<T>(GameObject prefab, System.Action<GameObject, T> init, List<T> data)
        {
            foreach (var item in data)
            {
                AddDown(prefab, init, item);
            }
        }

        /// <summary>Sizes the content to hold every item with the spacing between them.</summary>
        public void FitHeight()
        {
            float height = 0;
            foreach (var obj in Data)
            {
                height += obj.GetComponent<RectTransform>().sizeDelta.y + Spacing;
            }
            var content = Content ? Content : GetComponent<RectTransform>();
            content.sizeDelta = new Vector2(content.sizeDelta.x, Mathf.Max(0, height - Spacing));
        }

        void ScrollTo(int index)
        {
            if (!Content || index < 0 || index >= Data.Count) return;
            float y = 0;
            for (int i = 0; i < index; i++)
            {
                y += Data[i].GetComponent<RectTransform>().sizeDelta.y + Spacing;
            }
            Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, y);
        }
    }
}
