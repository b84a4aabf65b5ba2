/*
 * Drives one champion slot in the ban/pick draft. Init clears any state left from earlier use,
 * tints the hover by team and shows pick or ban request markers taken from the handler's events.
 * BanRoutine and the pick routines play animated transitions and then call BanSlot, BluePickSlot
 * or RedPickSlot to set the final look; those setters can also be called directly. The fearless
 * methods mark the champion as blocked for both sides or for one phase. The Selected and fearless
 * flags gate CanSelect and OnSelect, and Update drives the hover overlays and an idle sprite loop
 * while the slot is hovered.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Syvovan.UI;

using Coffee.UIExtensions;

public class BanPickSlot : ChampionInfoSlot
{
    /// <summary>
    /// Set only in Init. CanSelect and OnSelect read its State, and OnSelect forwards to it, so
    /// neither may run before Init.
    /// </summary>
    private BanPickView View;

    public UILayoutConfig Layout;

    public GameObject Ban;
    public GameObject BluePick;
    public GameObject RedPick;

    public GameObject BanFront;
    public GameObject BluePickFront;
    public GameObject RedPickFront;

    public GameObject FearlessCommonSlot;
    public GameObject FearlessTag;
    public GameObject FearlessMySlot;
    public GameObject FearlessEnemySlot;

    public GameObject Panel;
    public GameObject BanAnim;
    public GameObject BluePickAnim;
    public GameObject RedPickAnim;
    public Text Picked;

    public Image Hover;
    public Material BlueHover;
    public Material RedHover;

    public Sprite EnemyBlue;
    public Sprite EnemyRed;

    public GameObject PickIndicator;
    public GameObject BanIndicator;
    public GameObject RequestHover;

    public GameObject FearlessHover;
    public I18nLabel FearlessText;

    public I18nLabel RequestType;
    public I18nLabel RequestName;

    /// <summary>
    /// Set by a ban, a pick or a common fearless block. It blocks selection in every phase and
    /// stops the hover idle loop.
    /// </summary>
    public bool Selected = false;

    /// <summary>
    /// FearlessMySelected blocks selection only in the Pick state, and FearlessEnemySelected only
    /// in the Ban state.
    /// </summary>
    public bool FearlessMySelected = false;
    public bool FearlessEnemySelected = false;

    /// <summary>
    /// Holds the running idle coroutine so Update starts at most one and can stop it later; null
    /// means none is running.
    /// </summary>
    private IEnumerator IdleRoutine;

    public void Init(BanPickView banpick, EntityViewInfo info, TeamType type)
    {
        Info = info;

        if (type == TeamType.Blue)
        {
            Hover.material = BlueHover;
        }
        else
        {
            Hover.material = RedHover;
        }

        // Find returns the first matching event or null, so only the first bonus or ban event for
        // this champion is shown.
        GamePickBonusEvent pickbonus = banpick.Handler.Events.Find((e) => e is GamePickBonusEvent && (e as GamePickBonusEvent).Champ == info.Name) as GamePickBonusEvent;
        GameBanEvent banevent = banpick.Handler.Events.Find((e) => e is GameBanEvent && (e as GameBanEvent).Champ == info.Name) as GameBanEvent;

        PickIndicator.SetActive(pickbonus != null);
        if (pickbonus != null)
        {
            RequestType.text = "match.request.pick";
            RequestName.text = pickbonus.Target.Name;
        }
        // If both events exist, this branch runs second, so the labels show the ban request while
        // both indicators stay visible.
        BanIndicator.SetActive(banevent != null);
        if (banevent != null)
        {
            RequestType.text = "match.request.ban";
            RequestName.text = banevent.Target.Name;
        }
        // Every state overlay and selection flag is reset here because the same slot may be reused
        // with leftover ban, pick or fearless markers.
        Ban.SetActive(false);
        Picked.gameObject.SetActive(false);
        BanAnim.GetComponent<SlotAnim>().Init();
        BluePickAnim.GetComponent<SlotAnim>().Init();
        RedPickAnim.GetComponent<SlotAnim>().Init();
        BluePick.SetActive(false);
        RedPick.SetActive(false);
        BluePickFront.SetActive(false);
        RedPickFront.SetActive(false);
        BanFront.SetActive(false);
        FearlessMySlot.SetActive(false);
        FearlessEnemySlot.SetActive(false);
        FearlessCommonSlot.SetActive(false);
        FearlessTag.SetActive(false);
        Selected = false;
        FearlessMySelected = false;
        FearlessEnemySelected = false;

        GetComponent<Selectable>().interactable = true;

        View = banpick;

        // Clears grayscale left by an earlier ban before the base Init and the face reset.
        Face.GetComponent<UIEffect>().effectMode = EffectMode.None;
        Init(info);
        SetFace(Info.Face);
    }

    public IEnumerator BanRoutine()
    {
        Selected = true;
        BanAnim.SetActive(true);
        BanAnim.GetComponent<SlotAnim>().OffAll();

        // The steps total about 0.6s: a 0.25s wait, a 0.3s ease alongside the SlotAnim run, then
        // 0.05s.
        yield return new WaitForSeconds(0.25f);

        BanAnim.GetComponent<SlotAnim>().Run(0.3f);

        // The lerp starts from the name's current color, so a ratio of 0.5 gives the midpoint
        // toward Disabled and half grayscale.
        Color startColor = Name.color;

        Face.GetComponent<UIEffect>().effectMode = EffectMode.Grayscale;
        Face.GetComponent<UIEffect>().effectFactor = 0;

        var banColor = Layout.GetColor("Disabled");

        yield return UIAnimations.Ease(0, 1, EasingFunction.Ease.EaseInOutQuint, 0.3f, (ratio) =>
        {
            Name.color = Color.Lerp(startColor, banColor, ratio);
            Face.GetComponent<UIEffect>().effectFactor = ratio;
        });

        yield return new WaitForSeconds(0.05f);

        BanAnim.SetActive(false);
        // Applies full grayscale, the Disabled color and Selected again, so the end state matches
        // a direct BanSlot call.
        this.BanSlot();
    }

    public IEnumerator BluePickRoutine(int order)
    {
        yield return PickRoutine(BluePickAnim, order);
        BluePickSlot(order);
    }

    public IEnumerator RedPickRoutine(int order)
    {
        yield return PickRoutine(RedPickAnim, order);
        RedPickSlot(order);
    }

    private IEnumerator PickRoutine(GameObject anim, int order)
    {
        Selected = true;

        // With 10 base-attack frames, wait is 0.8s. The fixed steps take 0.6s, so a further 0.2s
        // lets the attack finish first. With 5 frames (0.4s) there is no extra wait.
        float wait = 0.08f * Info.BaseAttack.Count;

        // Runs as its own coroutine so the attack frames play while the panel and name animate.
        StartCoroutine(RunBaseAttack(0.08f));

        Panel.SetActive(false);
        Picked.text = $"{order}";
        anim.SetActive(true);
        anim.GetComponent<SlotAnim>().OffAll();
        anim.GetComponent<SlotAnim>().RunPanel(0.4f);

        yield return new WaitForSeconds(0.4f);

        anim.GetComponent<SlotAnim>().RunName(0.2f);

        yield return new WaitForSeconds(0.2f);

        if (wait > 0.6f)
        {
            yield return new WaitForSeconds(wait - 0.6f);
        }

    }

    /// <summary>
    /// Uses the same checks as OnSelect. Keep the two in step.
    /// </summary>
    public bool CanSelect()
    {
        if (Selected) return false;
        if (FearlessMySelected && View.State == BanPickState.Pick) return false;
        if (FearlessEnemySelected && View.State == BanPickState.Ban) return false;

        return true;
    }

    public override void OnSelect()
    {
        if (Selected) return;
        if (FearlessMySelected && View.State == BanPickState.Pick) return;
        if (FearlessEnemySelected && View.State == BanPickState.Ban) return;

        // Selects on behalf of the local player's index.
        View.Select(NetworkHandler.PlayerIndex, this);
    }

    public void BanSlot()
    {
        Ban.SetActive(true);
        BanFront.SetActive(true);
        // A ban or pick hides every fearless overlay. The fearless flags stay set, but Selected
        // blocks selection anyway.
        FearlessMySlot.SetActive(false);
        FearlessEnemySlot.SetActive(false);
        FearlessCommonSlot.SetActive(false);
        FearlessTag.SetActive(false);

        Face.GetComponent<UIEffect>().effectMode = EffectMode.Grayscale;
        Face.GetComponent<UIEffect>().effectFactor = 1;
        Name.color = Layout.GetColor("Disabled");

        Selected = true;
    }

    public void FearlessBanSlot()
    {
        // Sets Selected, so the champion is blocked in both phases, unlike the one-phase fearless
        // flags.
        FearlessCommonSlot.SetActive(true);
        FearlessTag.SetActive(true);

        Face.GetComponent<UIEffect>().effectMode = EffectMode.Grayscale;
        Face.GetComponent<UIEffect>().effectFactor = 1;
        Name.color = Layout.GetColor("Disabled");
        FearlessText.text = "match.fearless.common";

        Selected = true;
    }

    public void FearlessMyBanSlot(TeamType myTeam)
    {
        FearlessText.text = "match.fearless.my";
        // Only dims the name. The face keeps its color and Selected stays false, so the slot
        // remains selectable in the Ban state.
        Name.color = Layout.GetColor("Disabled");
        FearlessMySlot.SetActive(true);

        FearlessMySelected = true;
    }

    public void FearlessEnemyBanSlot(TeamType enemyTeam)
    {
        FearlessText.text = "match.fearless.enemy";
        FearlessEnemySlot.SetActive(true);

        // The badge sprite follows the enemy team's color.
        FearlessEnemySlot.GetComponent<Image>().sprite = enemyTeam == TeamType.Blue ? EnemyBlue : EnemyRed;

        FearlessEnemySelected = true;
    }

    public void BluePickSlot(int order)
    {
        BluePick.SetActive(true);
        BluePickFront.SetActive(true);
        FearlessMySlot.SetActive(false);
        FearlessEnemySlot.SetActive(false);
        FearlessCommonSlot.SetActive(false);
        FearlessTag.SetActive(false);

        Picked.gameObject.SetActive(true);
        Selected = true;
        // Resets the name to white, since a fearless block may have set the Disabled color.
        Name.color = Color.white;
        Picked.text = $"{order}";
    }

    public void RedPickSlot(int order)
    {
        RedPick.SetActive(true);
        RedPickFront.SetActive(true);
        FearlessMySlot.SetActive(false);
        FearlessEnemySlot.SetActive(false);
        FearlessCommonSlot.SetActive(false);
        FearlessTag.SetActive(false);

        Picked.gameObject.SetActive(true);
        Selected = true;
        Name.color = Color.white;
        Picked.text = $"{order}";
    }

    private void SetFace(Sprite sprite)
    {
        Face.sprite = sprite;
        Face.SetNativeSize();
        // Applies a position offset for this one champion. For other champions SetFace leaves the
        // anchored position unchanged.
        if (Info.Name == "Werewolf")
        {
            Face.GetComponent<RectTransform>().anchoredPosition = new Vector2(-5, -14);
        }
    }

    private IEnumerator RunBaseAttack(float perFrame)
    {
        var sprites = Info.BaseAttack;
        // With no frames the current face is left as is; otherwise the loop ends by restoring the
        // base face.
        if (sprites.Count == 0) yield break;

        foreach (var sprite in sprites)
        {
            SetFace(sprite);
            yield return new WaitForSeconds(perFrame);
        }
        SetFace(Info.Face);
    }

    private IEnumerator RunIdle(float first, float perFrame)
    {
        var sprites = Info.Idle;
        // An empty list ends the coroutine at once, but IdleRoutine stays non-null, so Update does
        // not restart it until the hover ends.
        if (sprites.Count == 0) yield break;

        while (true)
        {
            // The first frame of each pass shows for `first` and the rest for perFrame. With 3
            // frames at 0.18s and 0.14s, one cycle takes 0.46s. The flag resets on every pass.
            bool firstShown = false;
            foreach (var sprite in sprites)
            {
                SetFace(sprite);

                if (firstShown)
                {
                    yield return new WaitForSeconds(perFrame);
                }
                else
                {
                    yield return new WaitForSeconds(first);
                    firstShown = true;
                }
            }
        }
    }

    public void Update()
    {
        // RequestHover changes only while an indicator is shown; otherwise it keeps its last
        // state.
        if (PickIndicator.activeSelf || BanIndicator.activeSelf)
        {
            RequestHover.SetActive(GetComponent<UIElement>().State == UIState.Hover);
        }

        if (FearlessCommonSlot.activeSelf || FearlessMySlot.activeSelf || FearlessEnemySlot.activeSelf)
        {
            FearlessHover.SetActive(GetComponent<UIElement>().State == UIState.Hover);
        }
        else
        {
            FearlessHover.SetActive(false);
        }

        // Leaving hover or becoming Selected stops the idle loop and restores the base face.
        // Setting Selected at the start of a ban or pick is what ends the loop.
        if (GetComponent<UIElement>().State != UIState.Hover || Selected)
        {
            if (IdleRoutine != null)
            {
                StopCoroutine(IdleRoutine);
                IdleRoutine = null;
                SetFace(Info.Face);
            }
            return;
        }
        if (IdleRoutine == null)
        {
            IdleRoutine = RunIdle(0.18f, 0.14f);
            StartCoroutine(IdleRoutine);
        }
    }
}
