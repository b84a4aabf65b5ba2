/*
 * Destroys the animator's whole GameObject when the attached animation state exits.
 */
using UnityEngine;

public class DestroyBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Destroy(animator.gameObject);
    }
}
