/*
 * Base class for one league setting row. The owner clicks buttons under Container, and the chosen
 * index is highlighted through UIHover.Focused and passed to OnSelect. Guests, and anyone viewing
 * a loaded game, see only the Guest object, which InitGuest fills in. Subclasses supply OnHover,
 * OnSelect, InitGuest and InitGuestDesc.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeagueDetailOptions : MonoBehaviour
{
    public LeagueDetail Panel;
    public Transform Container;
    public GameObject Guest;
    public int DefaultOption;
    protected Button[] Buttons;
    public InputHandler Input;
    
    public int Selected;
    protected virtual void Start()
    {
        Input.BindButton(ButtonType.X, 0, ResetValue);
        Buttons = Container.GetComponentsInChildren<Button>();
        Init();

        for(int i = 0; i < Buttons.Length; i++) 
        {
            // Copies the loop index so each listener captures its own button number rather than
            // the final value of i.
            int j = i;
            Buttons[i].onClick.AddListener(()=>{Select(j);});
            OnInit(i, Buttons[i].gameObject);
        }

        // The default is applied only by a lobby owner on a new game, so guests and resumed games
        // keep their loaded values.
        if(!NetworkHandler.Instance.IsLobbyOwner || NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False") return;

        Select(DefaultOption);
    }

    private void OnEnable()
    {
        Update();
    }

    public virtual void ResetValue()
    {
        Select(DefaultOption);
    }

    public virtual void Select(int idx)
    {
        this.Selected = idx;
        // Select can run before Start, for example when another option calls it, so the buttons
        // are collected on demand.
        if(Buttons == null)
            Buttons = Container.GetComponentsInChildren<Button>();
        for(int i = 0; i < Buttons.Length; i++)
        {
            Buttons[i].GetComponent<UIHover>().Focused = (i == idx);
        }
        OnSelect(idx);
    }

    protected virtual void Update()
    {
        // Does nothing until the buttons are gathered; OnEnable calls this and can run before
        // Start.
        if(Buttons == null) return;
        Container.gameObject.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");
        Guest.SetActive(!NetworkHandler.Instance.IsLobbyOwner || NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False");
        InitGuest();
        // Only the owner's hovered button drives the description; guests get it from InitGuestDesc
        // instead.
        if(NetworkHandler.Instance.IsLobbyOwner)
        {
            for(int i = 0; i < Buttons.Length; i++)
            {
                if(Buttons[i].GetComponent<UIHover>().IsHover)
                {
                    Panel.Desc.text = OnHover(i);
                }
            }
        }
    }

    public virtual void InitGuestDesc()
    {

    }

    protected virtual void Init()
    {
        Container.gameObject.SetActive(NetworkHandler.Instance.IsLobbyOwner && NetworkHandler.Instance.NowLobby.GetData("IsNewGame") != "False");
        Guest.SetActive(!NetworkHandler.Instance.IsLobbyOwner || NetworkHandler.Instance.NowLobby.GetData("IsNewGame") == "False");
    }

    protected virtual string OnHover(int idx)
    {
        return "";
    }

    protected virtual void OnInit(int idx, GameObject button)
    {

    }

    protected virtual void OnSelect(int idx)
    {

    }

    protected virtual void InitGuest()
    {

    }
}
