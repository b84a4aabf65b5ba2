/*
 * Hides the animated object once it leaves the Animator state carrying this behaviour.
 */
using UnityEngine;

public class DisableBehaviour : StateMachineBehaviour{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex){
        // Deactivating the whole GameObject also stops this Animator from updating.
        animator.gameObject.SetActive(false);
    }
}
