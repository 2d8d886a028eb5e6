/*
 * Moves two groups of objects at once, one up and one down. A coroutine polls their completion
 * flags every frame. When both groups are done, the camera glides to the first sublevel, the state
 * becomes ended and the callback runs. ResetState places the camera, returns both groups and
 * clears the flags.
 */
using System.Collections;
using System;
using UnityEngine;

public class WWestOpening : Opening
{
    public MoversController upController;
    public MoversController downController;
    bool movedUp, movedDown;

    public override void Init(Action onDoneCallback)
    {
        this.ResetState(onDoneCallback);
        state = OpeningState.inited;
    }

    public override void Act(Action onDoneCallback)
    {
        state = OpeningState.acting;

        upController.StartMoving(delegate
        {
            movedUp = true;
        });

        downController.StartMoving(delegate
        {
            movedDown = true;
        });

        // Started after both movers and reads only flags, so it works even if a mover's callback
        // has already fired.
        StartCoroutine(ActCoroutine(onDoneCallback));
    }

    IEnumerator ActCoroutine(Action onDoneCallback)
    {
        while (!(movedDown && movedUp))
        {
            yield return null;
        }

        LevelsManager lm = LevelsManager.Instance;
        lm.cameraController.MoveAndRotateTowards(lm.loadedLevel.subLevels[0].cameraPositon, delegate
        {
            state = OpeningState.ended;
            if (onDoneCallback != null)
            {
                onDoneCallback();
            }
        });
    }

    public override void ResetState(Action onDoneCallback)
    {
        // The camera is placed during reset, so it is ready before Act.
        this.SetCameraPosition(LevelsManager.Instance.cameraController.transform);
        upController.ResetLocalPositions();
        downController.ResetLocalPositions();

        movedDown = false;
        movedUp = false;
        state = OpeningState.inited;

        if (onDoneCallback != null)
        {
            onDoneCallback();
        }
    }
}
