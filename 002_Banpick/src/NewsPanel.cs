using System;
using System.Collections.Generic;
using Samoyed.UI;
using UnityEngine;

/// <summary>
/// Shows a news item of the day: its title and contents; news that needs an answer (a contract, a
/// request, ...) offers its choices and is answered through them, other news is just closed.
/// </summary>
public class NewsPanel : MonoBehaviour
{
    public I18nLabel Title;
    public I18nLabel Contents;
    public I18nLabel Date;
    public GameObject ConfirmButtons;
    public GameObject CloseButton;

    protected News News;

    public void Open(News news)
    {
        News = news;
        FocusStack.Push(GetComponent<CanvasGroup>(), true);
        Title.text = news.Key;
        Title.SetBuildParam(news.TitleParam ?? new Dictionary<string, string>());
        Contents.text = news.ContentsKey;
        Contents.SetBuildParam(news.ContentsParam ?? new Dictionary<string, string>());
        Date.text = $"{news.Time.Season}.{news.Time.Month}";
        ConfirmButtons.SetActive(news.NeedConfirm);
        CloseButton.SetActive(!news.NeedConfirm);
        if (InputHandler.IsPad) GetComponent<UIElement>().TriggerFocus();
    }

    /// <summary>Answers the news with the choice (its meaning depends on the kind of news) and closes it.</summary>
    public void Answer(int choice)
    {
        throw new NotImplementedException();
    }

    public void Close()
    {
        if (FocusStack.Top == GetComponent<CanvasGroup>()) FocusStack.Pop();
        News = null;
    }
}
