/*
 * Mirrors the static Chat title and playing message into UI text every frame, and presents choice
 * buttons from one of two prepared sets. OpenChoice shows the chosen set's base and enables one
 * button per ChoiceInfo, labelled with its name. After two frames it gives UI selection to the
 * first button. Choice passes a picked index back to Chat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatViewer : MonoBehaviour
{
    public Text TitleText;
    public Text ChatText;

    public GameObject SmallChoiceBase;
    public List<GameObject> SmallChoices;
    public GameObject BigChoiceBase;
    public List<GameObject> BigChoices;

    void Update()
    {
        // TitleText is optional, but ChatText is always written.
        if (TitleText)
        {
            TitleText.text = Chat.NowTitle;
        }
        ChatText.text = Chat.PlayingMessage;
    }

    public void OpenChoice(bool isBig, ChoiceInfo[] choiceInfos)
    {
        var choiceBase = isBig ? BigChoiceBase : SmallChoiceBase;
        var choices = isBig ? BigChoices : SmallChoices;

        choiceBase.SetActive(true);
        foreach (var i in choices)
        {
            i.SetActive(false);
        }

        // Buttons beyond choiceInfos.Length stay hidden; each label is the button's child named
        // Text.
        for (int idx = 0; idx < choiceInfos.Length; ++idx)
        {
            choices[idx].SetActive(true);
            var rect = choices[idx].transform.Find("Text");
            var text = rect.GetComponent<Text>();
            text.text = choiceInfos[idx].Name;
        }

        StartCoroutine(ChoiceRoutine(choices[0]));
    }

    IEnumerator ChoiceRoutine(GameObject selected)
    {
        yield return null;
        yield return null;
        EventSystem.current.SetSelectedGameObject(selected);
    }

    public void Choice(int idx)
    {
        Chat.Choice(idx);
    }
}
