/*
 * Spawns an avatar and name label for each waiting player and shows their chat bubbles. Update
 * creates objects lazily for entries not yet in Waiter, using MyPrefab for this machine's player
 * and OtherPrefab otherwise. The static Instance lets the static chat handler reach the room.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaitingRoom : MonoBehaviour
{
    public GameObject OtherPrefab;
    public GameObject MyPrefab;
    public GameObject NamePrefab;
    public GameObject ChatPrefab; 
    public Transform Room;
    public Transform Canvas;
    public Transform ChatCanvas;
    Dictionary<int, GameObject> Waiter = new();
    static WaitingRoom Instance;
    private void Awake()
    {
        Instance = this;
    }
    void Update()
    {
        foreach(var wait in MultiLeagueHandler.Instance.Waitings)
        {
            if (!Waiter.ContainsKey(wait.PlayerIndex))
            {
                var obj = Instantiate(wait.PlayerIndex == NetworkHandler.PlayerIndex ? MyPrefab : OtherPrefab);
                obj.transform.SetParent(Room, false);
                obj.GetComponent<CoachHairMover>().Team = wait.PlayerIndex;
                var move = obj.GetComponent<WaitingCoachOther>();
                // Index is set only when the prefab has WaitingCoachOther, which follows the
                // stored position.
                if (move != null)
                {
                    move.Index = wait.PlayerIndex;
                }
                // Starts at the reported position, so the avatar does not slide in from the
                // origin.
                obj.transform.localPosition = (Vector2)wait.Pos;
                Waiter.Add(wait.PlayerIndex, obj);
                var name = Instantiate(NamePrefab);
                name.transform.SetParent(Canvas, false);
                name.GetComponent<WaitingRoomName>().Init(obj.transform, wait.PlayerIndex);
            }
        }
    }

    [SubscribePacket]
    public static void OnChatPacket(ChatResponsePacket packet)
    {
        // Chat arriving before the room exists, or from a player without an avatar yet, is
        // dropped.
        if (!Instance) return;
        if (!Instance.Waiter.ContainsKey(packet.Data.PlayerIndex)) return;
        var bubble = Instantiate(Instance.ChatPrefab);
        var player = Instance.Waiter[packet.Data.PlayerIndex].transform;
        bubble.GetComponent<RectTransform>().SetParent(Instance.ChatCanvas, false);
        bubble.GetComponent<WaitingChatBubble>().Init(player, packet.Data.Text);
    }
}
