/*
 * Shows one label/value pair, adding a colon to the label and showing a null value as blank.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyRoomInfo : MonoBehaviour {
    public Text Key;
    public Text Value;

    public void Init((string, string) data){
        Key.text = data.Item1 + ":";
        Value.text = data.Item2 ?? "";
    }
}
