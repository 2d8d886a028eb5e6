/*
 * A cannon shell kept frozen and hidden until it is shot. A Rigidbody force launches it, and after
 * a delay it swaps its skin for fireworks and freezes where it is.
 */
using System.Collections;
using UnityEngine;

public class CannonProjectile : MonoBehaviour
{
    public GameObject fireworks;
    public GameObject skin;
    Rigidbody rb;

    /// <summary>
    /// rb is only assigned in ResetSelf, so ResetSelf must run before the first Shoot.
    /// </summary>
    public void Shoot(Vector3 force, ForceMode forceMode, float fireworksDelay)
    {
        rb.constraints = RigidbodyConstraints.None;
        rb.gameObject.SetActive(true);
        rb.AddForce(force, forceMode);

        StartCoroutine(this.Timer(fireworksDelay));
    }

    public void ResetSelf()
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
        rb.gameObject.SetActive(false);
        fireworks.SetActive(false);
        skin.SetActive(true);
    }

    /// <summary>
    /// Freezing the position makes the fireworks burst in place, at the point the shell reached.
    /// </summary>
    IEnumerator Timer(float time)
    {
        yield return new WaitForSeconds(time);

        skin.SetActive(false);
        fireworks.SetActive(true);
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
    }
}
