/*
 * When a Ball enters the trigger, the coin is counted, hidden and announced with a sound. Its
 * particle is detached so it can still play, and OnEnable reattaches and stops it.
 */
using UnityEngine;


public class Coin : MonoBehaviour
{
    public ParticleSystem pickUpParticle;
    public Transform modelTransform;
    Transform mainCameraTransform;
    public bool lookAtCamera = true;
   
    #region Staff

    void Awake()
    {
        mainCameraTransform = Camera.main.transform;
    }

    void OnTriggerEnter(Collider other)
    {
        var ball = other.GetComponent<Ball>();
        if(ball!=null)
        {
            RecordsCounter.Instance.OnCoinCollected();
            gameObject.SetActive(false);
            SoundsManager.Instance.PlaySoundType(SoundType.coinCollected);

            // The particle is moved to the coin's parent, out of the now inactive coin, so it
            // stays active in the hierarchy and can play.
            pickUpParticle.transform.parent = transform.parent;
            pickUpParticle.Play();
        }
    }

    void Update()
    {
        if(lookAtCamera)
        {
            modelTransform.LookAt(mainCameraTransform);
        }
    }

    void OnEnable()
    {
        pickUpParticle.transform.parent = transform;
        pickUpParticle.transform.localPosition = Vector3.zero;
        pickUpParticle.Stop();
    }
    #endregion

}
