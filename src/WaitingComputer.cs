/*
 * Lets the local coach open the computer panel while standing in its trigger zone. A WaitingCoach
 * entering or leaving toggles IsOn. A opens the panel only then and with no focus context, and B
 * or Escape close it only while it tops the focus stack. Update shows the prompt for the current
 * input device.
 */
using Samoyed.UI;
using UnityEngine;

public class WaitingComputer : MonoBehaviour
{
    public InputHandler Input;
    public bool IsOn;
    public GameObject AniKey;
    public GameObject AniPad;
    public CanvasGroup Computer;
    public GameObject Indicator;
    public void Start()
    {
        Input.BindButton(ButtonType.A, h=>IsOn && !FocusStack.Context, OpenComputer);
        Input.BindButton(ButtonType.B, h => FocusStack.Top == Computer, CloseComputer);
        Input.BindButton(ButtonType.ESC, h => FocusStack.Top == Computer, CloseComputer);
    }
    void OpenComputer()
    {
        FocusStack.Push(Computer, true);
    }
    void CloseComputer()
    {
        FocusStack.Pop(true);
    }
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.GetComponent<WaitingCoach>()) return;
        IsOn = true;
    }
    public void OnTriggerExit2D(Collider2D collision)
    {
        if (!collision.gameObject.GetComponent<WaitingCoach>()) return;
        IsOn = false;
    }

    public void Update()
    {
        Indicator.SetActive(IsOn);
        if(InputHandler.IsPad)
        {
            AniPad.SetActive(IsOn);
            AniKey.SetActive(false);
        }
        else
        {
            AniPad.SetActive(false);
            AniKey.SetActive(IsOn);
        }
        
    }
}
