using UnityEngine;
using UnityEngine.UI;

/// <summary>Keeps the text of its InputField at most Limit characters long.</summary>
public class TextInputLengthLimiter : MonoBehaviour {
	public int Limit = 16;

	public static string LimitText(string text, int limit) {
		return text.Length > limit ? text.Substring(0, limit) : text;
	}

	void Update() {
		var input = GetComponent<InputField>();
		if (input && input.text.Length > Limit) {
			input.text = LimitText(input.text, Limit);
		}
	}
}
