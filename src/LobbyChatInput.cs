/*
 * Sends the typed text to lobby chat and reopens the field for the next line. Pressing Return
 * opens the field when it is not being edited.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyChatInput : MonoBehaviour
{
    /// <summary>
    /// Makes Update skip one frame after an edit ends, so the Return that submitted the text is not
    /// read again as an open command.
    /// </summary>
    bool IsEndEdit;
    void Update()
    {
        if (IsEndEdit)
        {
            IsEndEdit = false;
            return;
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            InputHandler.Focused = gameObject;
            GetComponent<ConsoleInputField>().ActivateInputField();
        }
    }

    public void OnEndEdit()
    {
        IsEndEdit = true;
        string text = GetComponent<ConsoleInputField>().text;
        if (text == "")
        {
            GetComponent<ConsoleInputField>().DeactivateInputField();
            return;
        }

        GetComponent<ConsoleInputField>().text = "";
        NetworkHandler.Instance.NowLobby.SendChatString(text);
        GetComponent<ConsoleInputField>().ActivateInputField();
    }
}
