/*
 * Shows a name label under a waiting-room avatar, highlighted for the local player. Init fills the
 * text once from stored data. LateUpdate places the label 50 units below the member each frame,
 * converting through the viewport to canvas-centred coordinates as the chat bubble does.
 */
using Samoyed.UI;
using UnityEngine;
using UnityEngine.UI;

public class WaitingRoomName : MonoBehaviour
{
    public UILayoutConfig Layout;
    public Transform Member;
    public void Init(Transform member, int index)
    {
        Member = member;
        string steamName = Store.Global.Get<TeamInfo>(index).SteamName;
        string teamName = Store.Global.Get<TeamInfo>(index).Name;
        string coachName = Store.Global.Get<TodayData>(index).CoachName;
        // Three lines: coach name, team name in brackets, then Steam name.
        GetComponent<Text>().text = $"{coachName}\n[{teamName}]\n{steamName}";
        if(index == NetworkHandler.PlayerIndex)
        {
            GetComponent<Text>().color = Layout.GetColor("MainSelectedYellow");
        }
    }


    public void LateUpdate()
    {
        RectTransform ParentCanvas = GameObject.FindGameObjectWithTag("Canvas").GetComponent<RectTransform>();
        Vector3 Pos = new Vector3(Member.position.x, Member.position.y);
        Pos.y -= 50;
        Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(Pos);
        Vector2 WorldObject_ScreenPosition = new Vector2(((ViewportPosition.x * ParentCanvas.sizeDelta.x) - (ParentCanvas.sizeDelta.x * 0.5f)), ((ViewportPosition.y * ParentCanvas.sizeDelta.y) - (ParentCanvas.sizeDelta.y * 0.5f)));
        GetComponent<RectTransform>().anchoredPosition = WorldObject_ScreenPosition;
    }
}
