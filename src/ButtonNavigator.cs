/*
 * Shows Config's button sprite for Type and Outline in this object's Image, set at start and set
 * again every frame so that later changes appear.
 */
using UnityEngine;

public class ButtonNavigator : MonoBehaviour
{
    public Config Config;
    public ButtonType Type;
    public bool Outline = false;

    void Start()
    {
        GetComponent<UnityEngine.UI.Image>().sprite = Config.GetButton(Type, Outline);
    }

    private void Update()
    {
        GetComponent<UnityEngine.UI.Image>().sprite = Config.GetButton(Type, Outline);
    }
}
