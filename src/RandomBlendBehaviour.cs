/*
 * Sets Blend to 0 or 1 on state entry, since the integer Random.Range excludes its upper bound.
 */
using UnityEngine;

public class RandomBlendBehaviour : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat("Blend", Random.Range(0, 2));
    }
}
