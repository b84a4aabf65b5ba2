using System.Collections.Generic;
using System.Linq;
using Samoyed.UI;
using UnityEngine;

/// <summary>
/// Shows a news item of the day: its title and contents; news that needs an answer (a contract, a
/// request, ...) offers its choices and is answered through them, other news is just closed. An
/// interview's answers and a practice call's opponents are offered as a dialogue's choices (Chat).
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
        var choices = news switch
        {
            InterviewNews interview => interview.Types.Select(t => I18n.Info.Table.Get($"news.interview.answer[{t - 1}]")).ToList(),
            PracticeNews practice => practice.Teams.Select(t => t.Name).ToList(),
            _ => null,
        };
        if (news.NeedConfirm && choices != null)
            Chat.View(new MessageInfo
            {
                Title = Title.text,
                Messages = new[] { Contents.text },
                Choices = choices.Select((name, i) => new ChoiceInfo { Name = name, Callback = () => Answer(i) }).ToArray(),
            });
    }

    /// <summary>
    /// Answers the news with the choice and closes it. A roster call: 0 keeps the current first
    /// team (at most MaxCount), 1 takes the PlayerCount strongest. A contract: 0 renews every
    /// athlete, 1 only the first team, releasing the others. Sponsor offers: the offer taken. A
    /// practice call: the opponent taken. An interview: the answer given.
    /// The answer is handled here as a bot's would be, and a guest's goes to the server too.
    /// </summary>
    public void Answer(int choice)
    {
        var today = Store.Global.Get<TodayData>(NetworkHandler.PlayerIndex);
        var athletes = Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex).Athletes;
        var first = athletes.Where(a => a.Belong == AthleteBelong.FirstTeam);
        int index = today.NewsAll.IndexOf(News);
        if (News is RosterNews roster)
        {
            var team = choice == 0 ? first.Take(roster.MaxCount) : athletes.OrderByDescending(a => a.StatSum).Take(roster.PlayerCount);
            Send(new RosterConfirmPacket { NewsID = index, FirstTeam = team.Select(a => a.ID).ToList() });
        }
        else if (News is ContractNews)
        {
            var ok = new HashSet<int>((choice == 0 ? athletes : first).Select(a => a.ID));
            Send(new ContractConfirmPacket { NewsID = index, Ok = ok, Cancel = new HashSet<int>(athletes.Select(a => a.ID).Where(id => !ok.Contains(id))) });
        }
        else if (News is SponserNews)
        {
            Send(new SponserConfirmPacket { NewsID = index, Selected = new List<int> { choice } });
        }
        else if (News is PracticeNews practice)
        {
            practice.Choose(choice);
        }
        else if (News is InterviewNews interview)
        {
            interview.Answer(Store.Global.Get<TeamInfo>(NetworkHandler.PlayerIndex), choice);
        }
        Close();
    }

    static void Send<T>(T packet) where T : TFMPacket
    {
        if (NetworkHandler.Instance.State == NetworkConnectState.Client)
            NetworkHandler.Instance.SendToServer(packet);
        // A guest's answer takes effect here too, as on the server.
        NetworkHandler.Instance.SendToServerBot(NetworkHandler.PlayerIndex, packet);
    }

    public void Close()
    {
        if (FocusStack.Top == GetComponent<CanvasGroup>()) FocusStack.Pop();
        News = null;
    }
}
