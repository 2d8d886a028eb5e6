/*
 * Starts three mover groups (walls, castle, bridges) at once. The bridges' completion callback
 * starts the coroutine, which still waits for all three flags. It then swings each bridge's local
 * X angle toward openBrigesXEuler for up to 1.5 seconds and snaps any bridge not exactly there.
 * Finally the camera glides to the first sublevel, the state becomes ended and the callback runs.
 */
using System.Collections;
using System;
using UnityEngine;

public class MedievalOpening : Opening
{
    public MoversController wallsController;
    public MoversController castleController;
    public MoversController brigesController;

    public float brigesOpeningSpeed, openBrigesXEuler;
    bool wallsDone, castleDone, brigesDone;

    public override void Init(Action onDoneCallback)
    {
        state = OpeningState.inited;
        this.ResetState(onDoneCallback);
    }

    public override void Act(Action onDoneCallback)
    {
        state = OpeningState.acting;
        this.SetCameraPosition(LevelsManager.Instance.cameraController.transform);

        wallsController.StartMoving(delegate
        {
            wallsDone = true;
        });
        castleController.StartMoving(delegate
        {
            castleDone = true;
        });
        brigesController.StartMoving(delegate
        {
            brigesDone = true;
            // This is the only place the coroutine starts, so the sequence hinges on the bridges
            // finishing.
            StartCoroutine(ActCoroutine(onDoneCallback));
        });
    }

    IEnumerator ActCoroutine(Action onDoneCallback)
    {
        while (!wallsDone || !castleDone || !brigesDone)
        {
            yield return null;
        }

        Mover[] briges = brigesController.items;

        bool undone = true;
        // The time budget exists because LerpAngle covers only a fraction of the gap each frame
        // and may never land exactly on the target.
        float maxTime = 1.5f;

        while (undone)
        {
            maxTime -= Time.deltaTime;
            if (maxTime <= 0)
            {
                for (int i = 0; i < briges.Length; i++)
                {
                    Vector3 eulers = briges[i].transform.localEulerAngles;
                    // On timeout, each bridge still off target is set straight to the open angle,
                    // and the loop exits.
                    if (eulers.x != openBrigesXEuler)
                    {
                        undone = true;
                        briges[i].transform.localEulerAngles = new Vector3(openBrigesXEuler, 0, 0);
                    }
                }

                break;
            }

            // Assume done; any bridge still off target below sets it back.
            undone = false;

            for (int i = 0; i < briges.Length; i++)
                {
                    Vector3 eulers = briges[i].transform.localEulerAngles;
                if (eulers.x != openBrigesXEuler)
                {
                    undone = true;
                    // The fraction per frame is deltaTime*brigesOpeningSpeed; at 60 fps with speed
                    // 6, each frame closes 10% of the gap. LerpAngle handles the 0–360 wrap of
                    // localEulerAngles. Y and Z are forced to 0.
                    briges[i].transform.localEulerAngles = new Vector3(Mathf.LerpAngle(briges[i].transform.localEulerAngles.x, openBrigesXEuler, Time.deltaTime * brigesOpeningSpeed), 0, 0);
                }
            }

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

    /// <summary>
    /// Only movers, flags and state are reset; the camera is placed in Act.
    /// </summary>
    public override void ResetState(Action onDoneCallback)
    {
        wallsController.ResetLocalPositions();
        castleController.ResetLocalPositions();
        brigesController.ResetLocalPositions();

        wallsDone = false;
        castleDone = false;
        brigesDone = false;
        state = OpeningState.inited;

        if (onDoneCallback != null)
        {
            onDoneCallback();
        }
    }
}
