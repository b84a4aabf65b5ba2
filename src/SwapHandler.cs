/*
 * Lets a player swap athlete slots in a match by picking two slots in turn, and draws a swap line
 * for the player's team. Init resets the selection and reports the Swap step to the server.
 * LateUpdate clears a stale hover and renders the line between the selected and hovered slots.
 */
using Samoyed.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwapHandler : MonoBehaviour
{
    public InputHandler Input;
    public SwapLine BlueSwap;
    public SwapLine RedSwap;
    public MatchAthleteSlot Selected;
    public MatchAthleteSlot Hovered;

    TeamType Team;

    private void Start()
    {
        Input.BindButton(ButtonType.B, 0, Cancel);
    }

    public void Init(TeamType team)
    {
        Selected = null;
        Hovered = null;
        Team = team;
        NetworkHandler.Instance.SendToServer(new MatchFlowProcessPacket { Step = (MatchFlowStep.Swap, 0) });
    }

    public void Hover(MatchAthleteSlot slot)
    {
        Hovered = slot;
    }

    /// <summary>
    /// The first pick marks a slot. The second pick swaps it with the marked one and clears the
    /// mark, even when the same slot is picked twice.
    /// </summary>
    public void Select(MatchAthleteSlot slot)
    {
        if (Selected == null)
        {
            slot.Select();
            Selected = slot;
        }
        else
        {
            Selected.Swap(slot);
            Selected.Deselect();
            Selected = null;
        }
    }

    public void Cancel()
    {
        if (Selected) Selected.Deselect();
        Selected = null;
    }

    public void LateUpdate()
    {
        SwapLine line = BlueSwap;
        if (Team == TeamType.Red) line = RedSwap;

        // Drops the hover once the slot's UI element leaves the Hover state, so the line does not
        // point at a slot the cursor has left.
        if (Hovered != null && Hovered.GetComponent<UIElement>().State != UIState.Hover)
            Hovered = null;
        line.Render(Selected, Hovered);
    }

}
