/*
 * Runs the pre-match stadium presentation in two phases that share the EndRoutine flag and the
 * Routine field. Run fills the team logos, names, standings, competition and best-of labels. It
 * then starts IntroRoutine, a fade-in followed by chat bubbles, next to AfterIntro, which waits
 * for the flag, stops the routine and hands control to the tutorial and team selection.
 * AfterSelect clears the flag and starts AfterSelectRoutine, which plays both teams' card reveals
 * and athlete walk-ins at the same time. AfterDone then moves on to ban/pick when the routine ends
 * or a key is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Collections.Generic;

public class StadiumIntro : MonoBehaviour
{
    public CameraSetter Setter;
    public MatchHandler Handler;
    public Image Fade;
    [NonSerialized]
    MatchSchedule Schedule;
    public GameObject ChatPrefab;
    public Image BlueSmallLogo;
    public Text BlueSmallName;
    public Image RedSmallLogo;
    public Text RedSmallName;
    public Image BlueBigLogo;
    public Text BlueBigName;
    public I18nLabel BlueState;
    public Image RedBigLogo;
    public Text RedBigName;
    public I18nLabel RedState;
    public I18nLabel Competition;
    public Text Match;
    public Text BO;
    public GameObject AthletePrefab;
    public Transform Stadium;
    public Transform BlueStart;
    public List<Transform> BlueMove;
    public Transform RedStart;
    public List<Transform> RedMove;
    public List<StadiumCard> BlueCards;
    public List<StadiumCard> RedCards;
    public TutorialHandler Tutorial;
    /// <summary>
    /// Set either when the running presentation coroutine finishes or when a key is pressed; the
    /// After* watchers poll it every frame.
    /// </summary>
    bool EndRoutine;
    System.Collections.IEnumerator Routine;
    /// <summary>
    /// Number of RunMove coroutines still in progress; AfterSelectRoutine waits until it returns to
    /// zero.
    /// </summary>
    int MoveCount;

    public void Run(MatchSchedule schedule)
    {
        Setter.Set();
        Schedule = schedule;
        // The small header labels get no state label; only the big panels below pass one, so they
        // alone show the standings line.
        InitTeam(schedule.BlueTeam, BlueSmallLogo, BlueSmallName);
        InitTeam(schedule.RedTeam, RedSmallLogo, RedSmallName);
        InitTeam(schedule.BlueTeam, BlueBigLogo, BlueBigName, BlueState);
        InitTeam(schedule.RedTeam, RedBigLogo, RedBigName, RedState);
        if (schedule.Competition != null)
            Competition.text = schedule.Competition.Info.Name;
        else
            Competition.text = "";
        Match.text = schedule.MatchInfo;
        // Derives the series length from the wins needed, for example NeedWin 3 gives 3*2-1 =
        // "BO5".
        BO.text = $"BO{ schedule.NeedWin * 2 - 1 }";
        Routine = IntroRoutine();
        StartCoroutine(Routine);
        StartCoroutine(AfterIntro());
    }

    void InitTeam(TeamInfo team, Image logo, Text name, I18nLabel state = null)
    {
        logo.sprite = team.Logo;
        name.text = team.Name;
        if (state)
        {
            // Standings are hidden for tournaments and when the team has no competition; otherwise
            // rank and record come from the competition itself.
            if (team.Participating is Tournament || team.Participating == null)
                state.gameObject.SetActive(false);
            else
            {
                var result = team.Participating.GetMatchResult(team);
                // The set_diff format puts a sign on every case: 5 sets won and 2 lost gives "+3",
                // 2 won and 5 lost gives "-3", and a tie gives "+0".
                state.SetBuildParam(new Dictionary<string, string>
                {
                    { "rank", $"{team.Participating.GetRank(team)}" },
                    { "win", $"{result.Win}" },
                    { "lose", $"{result.Lose}" },
                    { "set_diff", $"{result.WinSet - result.LoseSet:+#;-#;+0}" }
                });
            }
        }
    }

    System.Collections.IEnumerator AfterIntro()
    {
        while (!EndRoutine)
        {
            if (InputHandler.AnyKey)
                EndRoutine = true;
            yield return null;
        }
        // Stopping the routine here also covers a skip in the middle of the fade, so the next line
        // forces alpha to 0 to leave the scene fully visible.
        StopCoroutine(Routine);
        Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, 0);
        Tutorial.AfterIntro(() => Handler.InitSelect());
    }

    System.Collections.IEnumerator IntroRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        yield return UIAnimations.Ease(1, 0, EasingFunction.Ease.Linear, 0.8f, alpha =>
        {
            Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, alpha);
        });
        yield return new WaitForSeconds(0.5f);
        // Integer Random.Range excludes its upper bound, so 15 to 24 bubbles spawn, 0.3 s apart,
        // which takes about 4.5 to 7.2 s.
        for (int chats = UnityEngine.Random.Range(15, 25), i = 0; i < chats; i++)
        {
            var go = Instantiate(ChatPrefab);
            go.transform.SetParent(transform, false);
            go.GetComponent<StadiumChat>().Init(new List<TeamInfo>
                {
                    Schedule.BlueTeam,
                    Schedule.RedTeam
                }, "stadium.chat");
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(2.5f);
        EndRoutine = true;
    }

    public void AfterSelect()
    {
        EndRoutine = false;
        Routine = AfterSelectRoutine();
        StartCoroutine(Routine);
        StartCoroutine(AfterDone());
    }

    System.Collections.IEnumerator AfterDone()
    {
        while (!EndRoutine)
        {
            yield return null;
            // Yielding before the first input check means the frame on which AfterSelect was
            // called is never read as a skip.
            if (InputHandler.AnyKey)
                EndRoutine = true;
        }

        // Unlike AfterIntro, Routine is not stopped here, so after a skip the remaining card and
        // athlete spawns keep running while ban/pick starts.
        Handler.InitBanpick();
    }

    System.Collections.IEnumerator AfterSelectRoutine()
    {
        var blueFirst = Schedule.BlueTeam.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).ToList();
        var redFirst = Schedule.RedTeam.Athletes.Where(a => a.Belong == AthleteBelong.FirstTeam).ToList();
        // StartCoroutine runs each RunMove up to its first yield at once, so MoveCount is already
        // 2 when the wait loop below first checks it.
        StartCoroutine(RunMove(BlueStart, blueFirst, BlueMove, BlueCards));
        StartCoroutine(RunMove(RedStart, redFirst, RedMove, RedCards));
        while (MoveCount > 0)
            yield return null;
        yield return new WaitForSeconds(2f);
        EndRoutine = true;
    }

    /// <summary>
    /// Reveals PlayerCount cards one by one, then spawns athletes at start that walk to their
    /// matching goals; athletes, goals and cards must each hold at least PlayerCount entries.
    /// </summary>
    System.Collections.IEnumerator RunMove(Transform start, List<Athlete> athletes, List<Transform> goals, List<StadiumCard> cards)
    {
        MoveCount += 1;
        for (int i = 0; i < Schedule.PlayerCount; i++)
        {
            cards[i].Run(athletes[i], true);
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < Schedule.PlayerCount; i++)
        {
            var view = Instantiate(AthletePrefab);
            view.transform.SetParent(Stadium, false);
            // Both positions are local to the Stadium parent, so start and goal transforms are
            // expected to live in that same space.
            view.transform.localPosition = start.localPosition;
            view.GetComponent<StadiumAthlete>().Init(athletes[i], goals[i].localPosition);
            yield return new WaitForSeconds(0.3f);
        }
        MoveCount -= 1;
    }
}
