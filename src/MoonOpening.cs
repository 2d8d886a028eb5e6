/*
 * The camera orbits a centre point while the mover runs. When the mover finishes, the orbit stops
 * and the camera is repositioned. The rocket then plays its landing animation while the camera
 * shakes with growing amplitude until OnRocketLanded. After that the camera glides to the first
 * sublevel, and the state ends. Init must run before Act because it caches the camera transform
 * that both coroutines use.
 */
using System.Collections;
using System;
using UnityEngine;

public class MoonOpening : Opening
{
    public MoversController mover;
    public float cameraRotationSpeed = 5;
    public Animator rocketAnimator;
    public ParticleSystem smoke, fire;
    public Transform cameraOrbitPosition, cameraRotationCenter;
    bool rocketLanded;

    Transform cameraTransform;
    Coroutine rotateCameraCoroutine;

    public override void Init(Action onDoneCallback)
    {
        // Cached here for Act and both coroutines.
        cameraTransform = LevelsManager.Instance.cameraController.transform;

        this.ResetState(onDoneCallback);
    }

    public override void Act(Action onDoneCallback)
    {
        cameraTransform.SetPositionAndRotation(cameraOrbitPosition.position, cameraOrbitPosition.rotation);
        rotateCameraCoroutine = StartCoroutine(RotateCamera());

        mover.StartMoving(delegate
        {
            StopCoroutine(rotateCameraCoroutine);
            this.SetCameraPosition(cameraTransform);

            StartCoroutine(ActCoroutine(onDoneCallback));
        });
    }

    /// <summary>
    /// Never ends on its own; only StopCoroutine in the mover callback halts it.
    /// </summary>
    IEnumerator RotateCamera()
    {
        while (true)
        {
            // Orbits at cameraRotationSpeed degrees per second around the world up axis; LookAt
            // keeps the centre framed.
            cameraTransform.RotateAround(cameraRotationCenter.position, Vector3.up, Time.deltaTime * cameraRotationSpeed);
            cameraTransform.LookAt(cameraRotationCenter);
            yield return null;
        }
    }

    IEnumerator ActCoroutine(Action onDoneCallback)
    {
        rocketAnimator.gameObject.SetActive(true);
        rocketAnimator.Play("RocketLanding");

        float shakeAmount = 0;
        int shakeDir = 1;

        while (!rocketLanded)
        {
            // Flips direction each frame while the maximum roll grows by 0.4 degrees per second;
            // after 2.5 s, a frame can roll up to 1 degree, scaled by a random 0 to 1.
            shakeDir *= -1;
            shakeAmount += Time.deltaTime / 2.5f;
            cameraTransform.Rotate(Vector3.forward, UnityEngine.Random.value * shakeDir * shakeAmount);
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
        rocketAnimator.gameObject.SetActive(false);
        rocketLanded = false;
        var emission = fire.emission;
        emission.enabled = true;
        emission = smoke.emission;
        emission.enabled = false;

        // Called without a null check, so Init needs a non-null callback.
        onDoneCallback();
    }

    /// <summary>
    /// Swaps fire for smoke and releases the shake loop in ActCoroutine.
    /// </summary>
    public void OnRocketLanded()
    {
        rocketLanded = true;
        var emission = fire.emission;
        emission.enabled = false;
        emission = smoke.emission;
        emission.enabled = true;
    }
}
