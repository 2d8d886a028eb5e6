/*
 * On leaving its animator state, calls OnMillStarted on the loaded level's WaterMillOpening.
 */
using UnityEngine;
public class MillStartedBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        (LevelsManager.LoadedLevel.opening as WaterMillOpening).OnMillStarted();
    }
}
