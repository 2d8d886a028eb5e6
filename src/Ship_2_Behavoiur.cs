/*
 * On leaving its animator state, calls OnShip_2Arrived on the loaded level's IslandsOpening.
 */
using UnityEngine;
public class Ship_2_Behavoiur : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        (LevelsManager.LoadedLevel.opening as IslandsOpening).OnShip_2Arrived();
    }
}
