using System;
using UnityEngine;

/// <summary>
/// The hub's reminders, set up once the day's news is read: what waits for the player today
/// (a match, a recruit, items, facilities), each a badge on its menu.
/// </summary>
public class NotificationHandler : MonoBehaviour
{
    public GameObject MatchBadge;
    public GameObject RecruitBadge;
    public GameObject ItemBadge;
    public GameObject FacilityBadge;

    public void Init()
    {
        throw new NotImplementedException();
    }
}
