using UnityEngine;

public class SpeedBehaviour : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ChampionView champ = animator.GetComponentInParent<ChampionView>();

        if (!champ)
            return;

        float time = champ.ActionPlayingTime;

        // A playing time of zero or less keeps the current speeds unchanged.
        if (time <= 0)
            return;
        
        // Scales playback so the clip fits the action time, e.g. a 2 s clip over 1 s plays at
        // speed 2.
        animator.speed = stateInfo.length / time;
        champ.EffectRunner.speed = stateInfo.length / time;

        foreach (var anim in champ.SubAnimators)
        {
            anim.speed = stateInfo.length / time;
        }
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The speed is reset before the parent lookup, so this animator is restored even without a
        // ChampionView.
        animator.speed = 1;
        ChampionView champ = animator.GetComponentInParent<ChampionView>();

        if (!champ)
            return;
        
        champ.EffectRunner.speed = 1;
        foreach (var anim in champ.SubAnimators)
        {
            anim.speed = 1;
        }
    }
}
