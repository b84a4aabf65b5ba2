/*
 * Holds one face image for a match result's pick and ban display, set by Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchResultPickban : MonoBehaviour
{
    public Image Face;

    public void Init(Sprite face)
    {
        Face.sprite = face;
    }
}
