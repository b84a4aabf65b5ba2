/*
 * When Init is called, sets this Image's sprite to the Healer, Dealer or Tanker sprite that
 * matches the given MatchPosition. Any other position leaves the current sprite as it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClassTag : MonoBehaviour
{
    public Sprite Healer;
    public Sprite Dealer;
    public Sprite Tanker;

    public void Init(MatchPosition pos)
    {
        switch (pos)
        {
            case MatchPosition.Healer:
                GetComponent<Image>().sprite = Healer;
                break;

            case MatchPosition.Dealer:
                GetComponent<Image>().sprite = Dealer;
                break;

            case MatchPosition.Tanker:
                GetComponent<Image>().sprite = Tanker;
                break;
        }
    }
}
