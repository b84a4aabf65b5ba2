/*
 * On start, shows Config's axis sprite for Type and Outline in this object's Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class AxisNavigator : MonoBehaviour
{
    public Config Config;
    public AxisType Type;
    public bool Outline = false;

    void Start()
    {
        GetComponent<UnityEngine.UI.Image>().sprite = Config.GetAxis(Type, Outline);
    }
}
