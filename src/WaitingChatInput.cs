using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The waiting room's chat line, as LobbyChatInput is the lobby's: Enter focuses it, and a line
/// ended with text goes to the server as a ChatPacket, which shows it over the sender's coach for
/// every player in the room.
/// </summary>
public class WaitingChatInput : MonoBehaviour
{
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
        NetworkHandler.Instance.SendToServer(new ChatPacket { Text = text });
        GetComponent<ConsoleInputField>().ActivateInputField();
    }
}
