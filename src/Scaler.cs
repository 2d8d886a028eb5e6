/*
 * Grows a transform's local scale toward targetScale in a coroutine, optionally passing itself to
 * a callback on arrival. With zeroScaleOnAwake, the scene scale becomes both original and target,
 * and the object starts at zero. ResetScale stops any run and returns the scale to zero, or to
 * originslScale otherwise.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class Scaler : MonoBehaviour
{
    public bool scaleOnStart, scaleOnEnable;
    public bool zeroScaleOnAwake = true;

    [ConditionalHide("zeroScaleOnAwake", false, true)]
    public Vector3 originslScale;

    [ConditionalHide("zeroScaleOnAwake", false, true)]
    public Vector3 targetScale;

    public float scalingSpeed = 1f;

    Transform tr;
    Coroutine scaleCoroutine;

    void Awake()
    {
        tr = transform;
        if (zeroScaleOnAwake)
        {
            originslScale = tr.localScale;
            targetScale = originslScale;
            tr.localScale = Vector3.zero;
        }
    }

	public void Start()
    {
        if(scaleOnStart)
            StartScaling(null);
    }

    void OnEnable()
    {
        if (scaleOnEnable)
            StartScaling(null);
    }

    void OnDisable()
    {
        // Only runs that enabling would start are undone here, so the next enable grows again from
        // the reset scale.
        if (scaleCoroutine != null && scaleOnEnable)
            ResetScale();
    }

    public void StartScaling(System.Action<Scaler> onDoneCallback)
    {
        // A second call resets first, so it starts over rather than continuing from the current
        // scale.
        if (scaleCoroutine != null)
            ResetScale();

        scaleCoroutine = StartCoroutine(Scale(onDoneCallback));
    }

    IEnumerator Scale(System.Action<Scaler> onDoneCallback)
    {
        while(tr.localScale != targetScale)
        {
            // The step is a vector distance, so growing from zero to (1,1,1) at speed 1 takes
            // about 1.73 seconds.
            tr.localScale = Vector3.MoveTowards(tr.localScale, targetScale, Time.deltaTime * scalingSpeed);
            yield return null;
        }
        scaleCoroutine = null;
        if (onDoneCallback != null)
            onDoneCallback(this);
    }

    public void ResetScale()
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
            scaleCoroutine = null;
        }

        tr.localScale = zeroScaleOnAwake ? Vector3.zero : originslScale;
    }

}
