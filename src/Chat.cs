/*
 * Runs one dialogue at a time through a single static instance. View loads a MessageInfo and
 * starts the Play coroutine, which reveals characters across pages. Skip, bound to the A button,
 * jumps ahead, and at the end either closes the viewer or opens the choices. Choice closes the
 * dialogue and runs the picked callback. PlayingMessage supplies the text to draw, and the two
 * yield instructions let other coroutines wait on this state.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UI = UnityEngine.UI;

/// <summary>
/// Waits while typing continues; it ends at the last character of the last page or when choices
/// open.
/// </summary>
public class WaitForChatPlayEnd : CustomYieldInstruction {
	public override bool keepWaiting { get => Chat.IsRunning; }
}
/// <summary>
/// Waits until the dialogue is fully closed, by Skip at the end or by a choice.
/// </summary>
public class WaitForChatEnd : CustomYieldInstruction {
	public override bool keepWaiting { get => Chat.IsPlaying; }
}

public class ChoiceInfo {
	public delegate void OnChoice();

	public string Name;
	public OnChoice Callback;
}

public class MessageInfo {
	public string Title;
	public string[] Messages;
	public bool IsBigChoice;
	public ChoiceInfo[] Choices;
}

public class Chat : MonoBehaviour {
	/// <summary>
	/// Set in Awake; every static member reads it.
	/// </summary>
	static Chat instance;

	public InputHandler Input;

	public float PlaySpeed;
	public int TextPerLine;

	/// <summary>
	/// pageIndex picks the message; viewIndex is the index of the last revealed character on that
	/// page.
	/// </summary>
	int pageIndex;
	int viewIndex;
	bool isPlaying;
	bool isChoosing;
	Coroutine playing;

	public GameObject Viewer;
	MessageInfo Info;

	/// <summary>
	/// The flags are cleared before the callback runs, so the callback can start a new View, which
	/// is ignored while isPlaying is true.
	/// </summary>
	public static void Choice(int idx) {
		instance.isPlaying = false;
		instance.isChoosing = false;
		instance.Viewer.SetActive(false);
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		instance.Info.Choices[idx].Callback();
	}

	public static string NowTitle {
		get => instance.Info.Title;
	}

	public static string NowPageMessage {
		get => instance.Info.Messages[instance.pageIndex];
	}

	/// <summary>
	/// Shows at most two lines: the previous full line, then the current line up to viewIndex. With
	/// TextPerLine 10 and viewIndex 23, the current text is characters 20 to 23 and the line above
	/// is characters 10 to 19.
	/// </summary>
	public static string PlayingMessage {
		get {
			int firstLineIdx = instance.viewIndex / instance.TextPerLine;
			int firstTextBase = firstLineIdx * instance.TextPerLine;
			int firstTextLen = instance.viewIndex - firstTextBase + 1;

			var firstText = NowPageMessage.Substring(firstTextBase, firstTextLen);
			if (firstLineIdx != 0) {
				var secondText = NowPageMessage.Substring((firstLineIdx - 1) * instance.TextPerLine, instance.TextPerLine);
				// Spaces become non-breaking so the text does not wrap at them.
				return (secondText + "\n" + firstText).Replace(' ', '\u00A0');
			}
			else {
				return firstText.Replace(' ', '\u00A0');
			}
		}
	}

	public static bool IsPlaying {
		get => instance.isPlaying;
	}

	public static bool IsRunning {
		get {
			if (!instance.isPlaying || instance.isChoosing)
				return false;
			if (instance.pageIndex != instance.Info.Messages.Length - 1 || instance.viewIndex != NowPageMessage.Length - 1)
				return true;
			return false;
		}
	}

	void Awake() {
		instance = this;
		Input.BindButton(ButtonType.A, h => IsPlaying, OnA);
	}

	public void OnA() {
		Skip();
	}

	public static void View(string titleKey, params string[] messageKey) {
		View(new System.Collections.Generic.Dictionary<string, string>(), titleKey, messageKey);
	}

	/// <summary>
	/// Keys are resolved in the I18n table and built with param. Choices is empty, so the final
	/// Skip closes the viewer.
	/// </summary>
	public static void View(System.Collections.Generic.Dictionary<string, string> param, string titleKey, params string[] messageKey) {
		var title = new I18nString(titleKey, I18n.Info.Table);
		I18nString[] messages = messageKey.Select(k => new I18nString(k, I18n.Info.Table)).ToArray();
		View(new MessageInfo {
			Title = title.Build(param),
			Messages = System.Linq.Enumerable.Select(messages, m => m.Build(param)).ToArray(),
			Choices = new ChoiceInfo[]{ }
		});
	}

	public static void View(I18nString title, params I18nString[] message) {
		View(new MessageInfo {
			Title = title.Build(),
			Messages = System.Linq.Enumerable.Select(message, m => m.Build()).ToArray(),
			Choices = new ChoiceInfo[]{ }
		});
	}

	/// <summary>
	/// Ignored while a dialogue is playing. info needs a non-null Choices and at least one message,
	/// because Skip and NowPageMessage index them directly.
	/// </summary>
	public static void View(MessageInfo info) {
		if (instance.isPlaying)
			return;

		instance.Info = info;
		instance.viewIndex = 0;
		instance.pageIndex = 0;
		instance.isPlaying = true;

		if(instance.Viewer.GetComponent<ChatViewer>().TitleText)
			instance.Viewer.GetComponent<ChatViewer>().TitleText.text = "";
		instance.Viewer.GetComponent<ChatViewer>().ChatText.text = "";

		instance.Viewer.GetComponent<ChatViewer>().BigChoiceBase.SetActive(false);
		instance.Viewer.GetComponent<ChatViewer>().SmallChoiceBase.SetActive(false);
		instance.Viewer.SetActive(true);

		// The last dialogue's typing may still be waiting out its delay; it must not type into this one.
		if (instance.playing != null)
			instance.StopCoroutine(instance.playing);
		instance.playing = instance.StartCoroutine(instance.Play());
	}

	/// <summary>
	/// Before the end, moves viewIndex to the next line boundary: viewIndex 3 with TextPerLine 10
	/// gives 10, capped at the page's last index.
	/// </summary>
	public static void Skip() {
		if (!instance.isPlaying || instance.isChoosing)
			return;

		if (instance.pageIndex == instance.Info.Messages.Length - 1 && instance.viewIndex == NowPageMessage.Length - 1) {
			if (instance.Info.Choices.Length != 0) {
				instance.isChoosing = true;
				instance.Viewer.GetComponent<ChatViewer>().OpenChoice(instance.Info.IsBigChoice, instance.Info.Choices);
			}
			else {
				instance.isPlaying = false;
				instance.Viewer.SetActive(false);
			}
		}
		else {
			int lineEnd = (instance.viewIndex / instance.TextPerLine + 1) * instance.TextPerLine;
			lineEnd = Mathf.Min(lineEnd, NowPageMessage.Length - 1);

			instance.viewIndex = lineEnd;
		}
	}

	/// <summary>
	/// Reveals one character every 1/PlaySpeed seconds, so PlaySpeed 20 gives 0.05 s. Passing the
	/// end of a non-final page moves to index 0 of the next page in the same frame.
	/// </summary>
	IEnumerator Play() {
		while (true) {
			if (instance.pageIndex == instance.Info.Messages.Length - 1 && viewIndex == NowPageMessage.Length)
				break;

			yield return new WaitForSeconds((1f / PlaySpeed));
			instance.viewIndex++;

			if (instance.viewIndex == NowPageMessage.Length && instance.pageIndex < instance.Info.Messages.Length - 1) {
				instance.viewIndex = 0;
				instance.pageIndex++;
			}
		}

		// The overshoot to Length and this clamp happen in one frame, so no reader sees viewIndex
		// past the last character.
		viewIndex = NowPageMessage.Length - 1;
	}
}
