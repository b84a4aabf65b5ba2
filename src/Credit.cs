/*
 * Builds a scrolling credits list from I18n keys. Start creates a header, then the labels for
 * section 0, widening them to a common width. It then adds section 1 and a final header. While
 * enabled, the list moves upward each frame from its reset position. Once it has scrolled past its
 * content, the list closes by popping the focus stack.
 */
using System.Collections.Generic;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;

public class Credit : MonoBehaviour {
	public GameObject HeaderPrefab;
	public GameObject ContentsPrefab;
	public RectTransform View;
	public float Speed;
	
	private void Start() {
		Create(this.HeaderPrefab, "credit[0].header");
		
		var cnt = I18n.Info.Table.GetSize("credit[0].contents");
		var views = new List<GameObject>();
		for (int i = 0; i < cnt; i++) {
			views.Add(Create(this.ContentsPrefab, $"credit[0].contents[{i}]"));
		}
		// Layout is rebuilt now so that preferredWidth reflects the new labels before it is read.
		LayoutRebuilder.ForceRebuildLayoutImmediate(View);
		var maxWidth = ListExt.Max(views, obj => obj.GetComponent<I18nLabel>().preferredWidth);
		foreach (var item in views) {
			item.GetComponent<I18nLabel>().alignment = TextAnchor.MiddleLeft;
			var rect = item.GetComponent<RectTransform>();
			// Every section 0 label gets the widest label's width plus 5 and is left-aligned, so
			// the labels line up as one column.
			rect.sizeDelta = new Vector2(maxWidth + 5, rect.sizeDelta.y);
		}
		
		Create(this.HeaderPrefab, "credit[1].header");
		cnt = I18n.Info.Table.GetSize("credit[1].contents");
		for (int i = 0; i < cnt; i++) {
			Create(this.ContentsPrefab, $"credit[1].contents[{i}]");
		}
		
		Create(this.HeaderPrefab, "credit[2].header");
    }

    public void Open() {
		FocusStack.Push(GetComponent<CanvasGroup>());
	}

	public void Close() {
		FocusStack.Pop();
		if (!InputHandler.Focused) {
			FocusStack.Top.GetComponent<UIElement>().TriggerFocus();
		}
	}

	private void OnEnable() {
		View.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -20);
	}

	private void Update() {
		View.GetComponent<RectTransform>().Translate(0, this.Speed * Time.deltaTime, 0);
		// Closes once the list has risen 400 units beyond its own height.
		if (View.GetComponent<RectTransform>().anchoredPosition.y > View.GetComponent<RectTransform>().sizeDelta.y + 400) {
			Close();
		}
	}

	private GameObject Create(GameObject prefab, string key) {
		var obj = GameObject.Instantiate(prefab);
		obj.transform.SetParent(this.View, false);
		obj.GetComponent<I18nLabel>().text = key;
		return obj;
	}
}
