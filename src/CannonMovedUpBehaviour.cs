/*
 * On leaving its animator state, calls CannonMovedUp on the CannonOpening attached to the
 * animator's parent object.
 */
using UnityEngine;
public class CannonMovedUpBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.transform.parent.GetComponent<CannonOpening>().CannonMovedUp();
    }
}
