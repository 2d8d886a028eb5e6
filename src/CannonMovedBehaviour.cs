/*
 * On leaving its animator state, calls CannonMoved on the CannonOpening found on the animator's
 * parent object.
 */
using UnityEngine;
public class CannonMovedBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.transform.parent.GetComponent<CannonOpening>().CannonMoved();
    }
}
