/*
 * Each frame, shows the multiplayer button only when an SDK exists and reports that multiplayer is
 * available.
 */
using UnityEngine;

public class MultiplayButton : MonoBehaviour
{
    public GameObject Button;

    void Update()
    {
        Button.SetActive(SDK.Instance?.CanMultiplay() ?? false);
    }
}
