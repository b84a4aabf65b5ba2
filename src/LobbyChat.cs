/*
 * Styles and sizes a chat line's Text. The colour methods take named colours from the layout
 * config, and InitSize measures the current text at the current width to set the line's height.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyChat : MonoBehaviour
{
    public Samoyed.UI.UILayoutConfig Layout;

    public void SetInfoColor()
    {
        GetComponent<Text>().color = Layout.GetColor("LightGrey");
    }

    public void SetMyChatColor()
    {
        GetComponent<Text>().color = Layout.GetColor("MainSelectedYellow");
    }

    public void SetOtherChatColor()
    {
        GetComponent<Text>().color = Layout.GetColor("White");
    }

    /// <summary>
    /// Best fit is turned off, the size is pinned to the font size and scale is set to 1, so the
    /// measured height matches the fixed font size.
    /// </summary>
    public void InitSize()
    {
        float width = GetComponent<RectTransform>().sizeDelta.x;
        TextGenerationSettings settings = GetComponent<Text>().GetGenerationSettings(new Vector2(width, 300));
        settings.resizeTextForBestFit = false;
        settings.resizeTextMinSize = settings.resizeTextMaxSize = settings.fontSize;
        settings.scaleFactor = 1;
        string text = GetComponent<Text>().text;
        float height = GetComponent<Text>().cachedTextGeneratorForLayout.GetPreferredHeight(text, settings);
        GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }
}
