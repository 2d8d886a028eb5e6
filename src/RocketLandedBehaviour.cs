/*
 * On leaving its animator state, finds the scene's MoonOpening and calls OnRocketLanded.
 */
using UnityEngine;
public class RocketLandedBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        FindObjectOfType<MoonOpening>().OnRocketLanded();
    }
}
