/*
 * Plays a cannon sequence: it turns the fire off, triggers the Move animation and waits until
 * animation events set the firing flag. It then fires each projectile in turn while that flag
 * stays set. Next it waits for a state machine behaviour to report the move finished, which also
 * turns the smoke on. The camera then glides to the first sublevel's view, and the bushes and
 * stones are shown and started. ResetState restores the whole scene, and Init depends on it to
 * leave the opening ready.
 */
using System.Collections;
using System;
using UnityEngine;

public class CannonOpening : Opening
{
    public Animator cannonAnimator;
    public ParticleSystem fire, smoke;
    public MoversController stonesMover;
    public GameObject bushesContainer;

    public float shotForce = 250, shotsRate = 0.5f, fireworksDelay = 1.5f;
    public ForceMode forceMode;
    public Transform projectileStartPosition;
    public CannonProjectile[] projectiles;
    /// <summary>
    /// Written by CannonAnimationEvents.StartFire and StopFire; ActCoroutine waits for true, and if
    /// it drops to false mid-volley the loop stops.
    /// </summary>
    [ReadOnly] public bool firing;
    /// <summary>
    /// cannonMoved is set by CannonMoved, which a state behaviour calls on state exit; ActCoroutine
    /// waits on it before cleaning up.
    /// </summary>
    bool cannonMoved, cannonMovedUp;

    public override void Init(Action onDoneCallback)
    {
        base.Init(onDoneCallback);

        // ResetState runs onDoneCallback itself, so the caller's callback fires during Init.
        this.ResetState(onDoneCallback);

        state = OpeningState.inited;
    }

    public override void Act(Action onDoneCallback)
    {
        base.Act(onDoneCallback);

        state = OpeningState.acting;
        StartCoroutine(ActCoroutine(onDoneCallback));
    }

    IEnumerator ActCoroutine(Action onDoneCallback)
    {
        yield return new WaitForSeconds(0.5f);

        var emission = fire.emission;
        emission.enabled = false;
        cannonAnimator.SetTrigger("Move");

        // Polls every frame until an animation event calls StartFire.
        while (!firing)
        {
            yield return null;
        }

        for (int i = 0; i < projectiles.Length; i++)
        {
            // If StopFire arrives early, the remaining projectiles are never shot and stay hidden
            // at the start point.
            if (!firing)
            {
                break;
            }

            yield return new WaitForSeconds(shotsRate);
            SoundsManager.Instance.PlaySoundType(SoundType.cannonShot);
            projectiles[i].transform.SetPositionAndRotation(projectileStartPosition.position, projectileStartPosition.rotation);
            // The magnitude is shotForce*0.5 plus shotForce times a random 0.5 to 1; with
            // shotForce 250 this gives 250 to 375.
            projectiles[i].Shoot(projectileStartPosition.forward * (shotForce * 0.5f + UnityEngine.Random.Range(0.5f, 1) * shotForce), forceMode, fireworksDelay);
        }

        // Set by CannonMoved, which also re-enables the smoke emission.
        while (!cannonMoved)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1);
        this.ResetProjectiles();

        LevelsManager lm = LevelsManager.Instance;
        // Bushes, stones and the ended state wait until the camera reaches the first sublevel's
        // anchor.
        lm.cameraController.MoveAndRotateTowards(lm.loadedLevel.subLevels[0].cameraPositon, delegate
        {
            bushesContainer.SetActive(true);
            stonesMover.StartMoving(null);

            state = OpeningState.ended;
            if (onDoneCallback != null)
            {
                onDoneCallback();
            }
        });
    }

    public void ResetProjectiles()
    {
        for (int i = 0; i < projectiles.Length; i++)
        {
            projectiles[i].ResetSelf();
            projectiles[i].transform.SetPositionAndRotation(projectileStartPosition.position, projectileStartPosition.rotation);
        }
    }

    public override void ResetState(Action onDoneCallback)
    {
        base.ResetState(onDoneCallback);

        bushesContainer.SetActive(false);
        stonesMover.ResetLocalPositions();
        LevelsManager lm = LevelsManager.Instance;
        lm.cameraController.transform.SetPositionAndRotation(cameraPosition.position, cameraPosition.rotation);
        // The smoke keeps playing with emission off, so CannonMoved only needs to switch emission
        // back on for the smoke to appear.
        smoke.Play();
        var emission = smoke.emission;
        emission.enabled = false;
        fire.Play();
        emission = fire.emission;
        emission.enabled = true;
        this.ResetProjectiles();
        cannonMoved = false;
        cannonMovedUp = false;
        firing = false;

        // Forces layer 0 back to Idle, so a rerun can fire the Move trigger from a known state.
        cannonAnimator.Play("Idle", 0);

        state = OpeningState.inited;
        if (onDoneCallback != null)
        {
            onDoneCallback();
        }
    }

    public void CannonMovedUp()
    {
        cannonMovedUp = true;
    }

    public void CannonMoved()
    {
        var emission = smoke.emission;
        emission.enabled = true;
        cannonMoved = true;
    }
}
