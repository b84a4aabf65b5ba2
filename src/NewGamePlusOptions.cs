/*
 * Base for the New Game Plus option rows. Start gathers the buttons under Container, wires each
 * click to Select and selects DefaultOption. Subclasses fill in OnInit, OnSelect and OnHover.
 */
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Generic.Dictionary<string, string>;
using String = System.String;
using Text = UnityEngine.UI.Text;

public class NewGamePlusOptions : MonoBehaviour {
	public NewGamePlusPanel Panel;
	public Transform Container;
	public int Selected { get; set; }
	public int DefaultOption;
	UnityEngine.UI.Button[] Buttons;

	void Start() {
		this.Buttons = Container.GetComponentsInChildren<UnityEngine.UI.Button>();

		for (int i = 0; i < this.Buttons.Length; i++) {
			// A per-iteration copy, so each listener keeps its own index instead of sharing i.
			var idx = i;
			this.Buttons[i].onClick.AddListener(() => { Select(idx); });
			OnInit(i, this.Buttons[i].gameObject);
		}

		Select(DefaultOption);
	}

	public void Select(int idx) {
		this.Selected = idx;

		for (int i = 0; i < this.Buttons.Length; i++) {
			var hover = this.Buttons[i].GetComponent<UIHover>();
			// Exactly the chosen button is marked focused; the others are cleared.
			hover.Focused = i == idx;
		}

		OnSelect(idx);
	}

	void Update() {
		for (int i = 0; i < Buttons.Length; i++) {
			var hover = this.Buttons[i].GetComponent<UIHover>();
			// If several buttons report hover, the last one wins.
			if (hover.IsHover) {
				Panel.Desc.text = OnHover(i);
			}
		}
	}

	protected virtual void OnInit(int idx, GameObject button) {}
	protected virtual void OnSelect(int idx) {}
	protected virtual String OnHover(int idx) { return ""; }
}
