/*
 * Moves a transform's local position toward a target a step at a time. A caller invokes Move once
 * per frame until it returns true. Init must run first. It fixes the start and target positions
 * and the total distance that the optional speed curve is measured against. In offset mode it
 * takes them from the current position and startOffset.
 */
using UnityEngine;
using UnityEngine.Events;

public class Mover : MonoBehaviour
{
    public bool useOffset = true;
    [ConditionalHide("useOffset", true)]
    public Vector3 startOffset;
    [ConditionalHide("useOffset", true, true)]
    public Vector3 startLocalPosition, targetLocalPosition;

    [Space(10)]
    public float moveSpeed = 10f;
    public bool constSpeed = true, randomizeSpeed;
    [ConditionalHide("constSpeed", true, true)]
    public AnimationCurve speedCurve;

    [Space(10)]
    [ReadOnly]
    public bool done;
    float currentSpeed, currentDistance, distance;
    Transform tr;

    void Awake()
    {
        tr = transform;
    }

    public bool Move()
    {
        if (tr.localPosition != targetLocalPosition)
        {
            if (constSpeed)
                currentSpeed = moveSpeed;
            else
            {
                // For a variable speed, the curve is sampled at the fraction already travelled.
                // With a distance of 4 and 1 remaining, it evaluates at 0.75, so the curve runs
                // from 0 at the start to 1 at the target.
                currentDistance = (tr.localPosition - targetLocalPosition).magnitude;
                currentSpeed = moveSpeed * speedCurve.Evaluate(1f - currentDistance / distance);
            }
            // MoveTowards never overshoots, so the exact equality check above is eventually met.
            tr.localPosition = Vector3.MoveTowards(tr.localPosition, targetLocalPosition, Time.deltaTime * currentSpeed);
            return false;
        }
        // done stays true until the next Init clears it.
        done = true;
        return true;
    }

    public void Init()
    {
        if (tr == null)
            tr = transform;

        if (useOffset)
        {
            // In offset mode the position the object was placed at becomes the target, and it
            // starts displaced by startOffset.
            targetLocalPosition = tr.localPosition;
            tr.localPosition += startOffset;
            startLocalPosition = tr.localPosition;
        }
        distance = (startLocalPosition - targetLocalPosition).magnitude;
        tr.localPosition = startLocalPosition;

        if (randomizeSpeed)
            moveSpeed *= Random.Range(.5f, 1f);

        done = false;
    }

    public void ResetLocalPosition()
    {
        tr.localPosition = startLocalPosition;
    }

}
