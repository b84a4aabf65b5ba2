/*
 * Shows a chat message as a bubble that follows a transform for three seconds, then destroys
 * itself. Run wraps the text and sizes the bubble. LateUpdate keeps it above the followed
 * transform and mirrors it near the right edge. Init must run right after creation, since
 * LateUpdate reads Follow.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class WaitingChatBubble : MonoBehaviour
{
    public Text Chat;
    public float Width;
    Transform Follow;
    public IEnumerator Run(string text)
    {
        StringBuilder textBuilder = new StringBuilder();
        var textSetting = Chat.GetGenerationSettings(new Vector2(Width, 300));
        // Fixed size and a scale factor of 1 make measured widths match the unscaled font size.
        textSetting.resizeTextForBestFit = false;
        int fs = textSetting.resizeTextMaxSize = textSetting.resizeTextMinSize = textSetting.fontSize;
        textSetting.scaleFactor = 1f;
        foreach (char c in text)
        {
            textBuilder.Append(c);
            // Greedy wrap: a character that pushes the line past Width - 20 moves to a new line.
            // With Width 200, lines break before exceeding 180.
            if (Chat.cachedTextGeneratorForLayout.GetPreferredWidth(textBuilder.ToString(), textSetting) > Width - 20)
            {
                textBuilder.Remove(textBuilder.Length - 1, 1);
                textBuilder.AppendLine();
                textBuilder.Append(c);
            }
        }
        float width = Chat.cachedTextGeneratorForLayout.GetPreferredWidth(textBuilder.ToString(), textSetting) + 22;
        float height = Chat.cachedTextGeneratorForLayout.GetPreferredHeight(textBuilder.ToString(), textSetting) + 26;
        GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        Chat.text = textBuilder.ToString();
        yield return new WaitForSeconds(3f);
        Destroy(gameObject);
    }
    public void Init(Transform follow, string text)
    {
        StartCoroutine(Run(text));
        Follow = follow;
    }
    void LateUpdate()
    {
        RectTransform ParentCanvas = GameObject.FindGameObjectWithTag("Canvas").GetComponent<RectTransform>();

        Vector3 pos = new Vector3(Follow.position.x, Follow.position.y);
        pos.y += 55;
        Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(pos);
        // Maps the viewport point to a canvas-centred position: viewport x 0.75 on a 640-wide
        // canvas gives 0.75 × 640 − 320 = 160.
        Vector2 worldObjectScreenPosition = new Vector2(((ViewportPosition.x * ParentCanvas.sizeDelta.x) - (ParentCanvas.sizeDelta.x * 0.5f)), ((ViewportPosition.y * ParentCanvas.sizeDelta.y) - (ParentCanvas.sizeDelta.y * 0.5f)));
        GetComponent<RectTransform>().anchoredPosition = worldObjectScreenPosition;
        // Mirroring both the bubble and its text flips the bubble's shape while the double flip
        // keeps the text readable.
        if (pos.x >= 320 - GetComponent<RectTransform>().sizeDelta.x)
        {
            Chat.GetComponent<RectTransform>().localScale = new Vector3(-1, 1, 1);
            GetComponent<RectTransform>().localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            Chat.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        }
    }
}
