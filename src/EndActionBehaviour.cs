/*
 * Clears the animator's XDir parameter to 0 whenever the attached state is entered; leaving the
 * state changes nothing.
 */
using UnityEngine;

public class EndActionBehaviour : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat("XDir", 0);
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
