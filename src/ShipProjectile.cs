/*
 * A ship cannonball held frozen at its recorded local start until Shoot releases it with an
 * impulse. Hitting anything other than startCollider hides the model and plays the explosion. Ten
 * seconds after shooting, the ball freezes again.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ShipProjectile : MonoBehaviour
{
    public GameObject model;
    [ReadOnly] public Vector3 startPosition;
    [ReadOnly] public Rigidbody rb;
    public ParticleSystem hitExplosion;
    public Collider startCollider;
    Coroutine timer;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Recorded once, so every Init returns the ball to where it was placed.
        startPosition = transform.localPosition;
    }

    public void Init()
    {
        hitExplosion.Stop();
        model.SetActive(true);
        transform.localPosition = startPosition;
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
        // Cancels a pending freeze timer so it cannot freeze the ball after a reset.
        StopAllCoroutines();
    }

    public void Shoot(Vector3 force)
    {
        // Restarts the ten-second timer so an earlier shot's timer cannot cut this one short.
        StopAllCoroutines();
        rb.constraints = RigidbodyConstraints.None;
        rb.AddForce(force, ForceMode.Impulse);
        StartCoroutine(Timer());
    }

    void OnCollisionEnter(Collision collision)
    {
        // Ignores the collider it starts in contact with, so it does not explode on launch.
        if (collision.collider != startCollider)
        {
            hitExplosion.Play();
            model.SetActive(false);
            rb.constraints = RigidbodyConstraints.None;
        }
    }

    IEnumerator Timer()
    {
        yield return new WaitForSeconds(10);
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
    }
}
