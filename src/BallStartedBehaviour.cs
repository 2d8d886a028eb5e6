/*
 * Ends the ball's start sequence: leaving this animator state calls ManualStartEnd on the Ball
 * found on the animator's parent.
 */
using UnityEngine;

public class BallStartedBehaviour : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.transform.parent.GetComponent<Ball>().ManualStartEnd();
    }
}
