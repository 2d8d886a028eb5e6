/*
 * Triggers the mill and the boat, then waits for OnMillStarted, which the mill's state behaviour
 * calls and which starts the water. Scaling and upward movement then run together. When both
 * finish, the camera glides to the first sublevel, the state becomes ended and the callback runs.
 */
using System.Collections;
using System;
using UnityEngine;

public class WaterMillOpening : Opening
{
    public MoversController upController;
    public ScalersController scalersController;
    public Animator millAnimator, boatAnimator;
    public ParticleSystem waterParticle;
    bool movedUp, scaled, millStarted;

    public override void Init(Action onDoneCallback)
    {
        this.ResetState(onDoneCallback);
        state = OpeningState.inited;
    }

    public override void Act(Action onDoneCallback)
    {
        state = OpeningState.acting;
        StartCoroutine(ActCoroutine(onDoneCallback));
    }

    IEnumerator ActCoroutine(Action onDoneCallback)
    {
        millAnimator.SetTrigger("Start");
        boatAnimator.SetTrigger("Move");

        // Set only by OnMillStarted.
        while (!millStarted)
        {
            yield return null;
        }

        scalersController.StartScaling(delegate
        {
            scaled = true;
        });

        upController.StartMoving(delegate
        {
            movedUp = true;
        });

        // Both completion callbacks must fire before the camera moves.
        while (!movedUp || !scaled)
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
        }
        );
    }


    public override void ResetState(Action onDoneCallback)
    {
        this.SetCameraPosition(LevelsManager.Instance.cameraController.transform);
        upController.ResetLocalPositions();
        scalersController.Reset();
        // Clears all three flags in one chained assignment.
        movedUp = scaled = millStarted = false;

        var emission = waterParticle.emission;
        emission.enabled = false;
        // Jumps straight to the start states instead of relying on trigger transitions.
        millAnimator.Play("Idle");
        boatAnimator.Play("Inactive");

        state = OpeningState.inited;

        if (onDoneCallback != null)
        {
            onDoneCallback();
        }
    }

    public void OnMillStarted()
    {
        var emission = waterParticle.emission;
        emission.enabled = true;
        millStarted = true;
    }
}
