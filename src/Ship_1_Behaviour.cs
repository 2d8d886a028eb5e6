/*
 * On leaving its animator state, calls OnShip_1Arrived on the loaded level's IslandsOpening.
 */
using UnityEngine;
public class Ship_1_Behaviour : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        (LevelsManager.LoadedLevel.opening as IslandsOpening).OnShip_1Arrived();
    }
}
