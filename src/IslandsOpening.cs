/*
 * Two ships sail in on animator triggers, and their state behaviours report arrival through
 * OnShip_1Arrived and OnShip_2Arrived. One second after both arrive, the ships take turns firing.
 * Each round activates ship 1's i-th effect and projectile, then ship 2's, with random pauses in
 * between. Ship 1 then sinks with its fire effect on. After three seconds the camera glides to the
 * first sublevel, and only then does the state end and the callback run. ResetState puts flags,
 * animators, effects and projectiles back.
 */
using System.Collections;
using System;
using UnityEngine;

public class IslandsOpening : Opening
{
    public Animator ship_1Animator, ship_2Animator;
    bool ship_1Arrived, ship_2Arrived;
    public ParticleSystem ship_1FireEffect;
    public GameObject[] ship_1Effects;
    public ShipProjectile[] ship_1Projectiles;

    public GameObject[] ship_2Effects;
    public ShipProjectile[] ship_2Projectiles;
    public float shipsFireRate = 0.2f, shootForce = 100;

    /// <summary>
    /// Init only delegates to ResetState, which sets the inited state and runs the callback.
    /// </summary>
    public override void Init(Action onDoneCallback)
    {
        this.ResetState(onDoneCallback);
    }

    public override void Act(Action onDoneCallback)
    {
        state = OpeningState.acting;
        // Places the level camera through the inherited SetCameraPosition before the ships are
        // triggered, since ResetState does not move it.
        this.SetCameraPosition(LevelsManager.Instance.cameraController.transform);
        StartCoroutine(ActCoroutine(onDoneCallback));
    }

    IEnumerator ActCoroutine(Action onDoneCallback)
    {
        ship_1Animator.SetTrigger("ComeIN");
        ship_2Animator.SetTrigger("ComeIN");

        // Both flags must be set; if either ship's behaviour never reports arrival, this waits
        // forever.
        while (!ship_1Arrived || !ship_2Arrived)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1);

        // Runs to the longer of the two effect arrays. Each effects array is indexed in step with
        // its projectiles array, so each projectiles array needs at least as many entries.
        for (int i = 0; ; i++)
        {
            if (i >= ship_1Effects.Length && i >= ship_2Effects.Length)
            {
                break;
            }

            if (ship_1Effects.Length > i)
            {
                ship_1Effects[i].SetActive(true);
                ship_1Projectiles[i].Shoot(ship_1Projectiles[i].transform.forward * shootForce);
                SoundsManager.Instance.PlaySoundType(SoundType.cannonShot);
            }
            // The pause is half of shipsFireRate plus a random amount up to another half; with 0.2
            // that is 0.1 to 0.2 s. Both pauses run even when a ship has nothing left to fire at
            // this index.
            yield return new WaitForSeconds(shipsFireRate / 2 + UnityEngine.Random.Range(0, shipsFireRate / 2));

            if (ship_2Effects.Length > i)
            {
                ship_2Effects[i].SetActive(true);
                ship_2Projectiles[i].Shoot(ship_2Projectiles[i].transform.forward * shootForce);
                SoundsManager.Instance.PlaySoundType(SoundType.cannonShot);
            }
            yield return new WaitForSeconds(shipsFireRate / 2 + UnityEngine.Random.Range(0, shipsFireRate / 2));
        }

        ship_1Animator.SetTrigger("Sink");
        var emission = ship_1FireEffect.emission;
        emission.enabled = true;

        yield return new WaitForSeconds(3);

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

    public void OnShip_1Arrived()
    {
        ship_1Arrived = true;
    }

    public void OnShip_2Arrived()
    {
        ship_2Arrived = true;
    }

    public override void ResetState(Action onDoneCallback)
    {
        ship_1Arrived = false;
        ship_2Arrived = false;

        // Returns the ships through triggers, so the animators move to idle by their own
        // transitions.
        ship_1Animator.SetTrigger("Ship-1 Idle");
        ship_2Animator.SetTrigger("Ship-2 Idle");

        var emission = ship_1FireEffect.emission;
        emission.enabled = false;

        // Walks the arrays in the same way as the firing loop, hiding every effect and
        // re-initialising its paired projectile.
        for (int i = 0; ; i++)
        {
            if (i >= ship_1Effects.Length && i >= ship_2Effects.Length)
            {
                break;
            }

            if (ship_1Effects.Length > i)
            {
                ship_1Effects[i].SetActive(false);
                ship_1Projectiles[i].Init();
            }

            if (ship_2Effects.Length > i)
            {
                ship_2Effects[i].SetActive(false);
                ship_2Projectiles[i].Init();
            }
        }

        state = OpeningState.inited;
        if (onDoneCallback != null)
        {
            onDoneCallback();
        }
    }
}
