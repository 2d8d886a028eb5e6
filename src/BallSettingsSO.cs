/*
 * Stores a ball's tuning as an asset and copies it in both directions: SetBall writes every value
 * onto a Ball and its Rigidbody, and SaveBall reads the same values back from a Ball into the
 * asset. The two methods mirror each other field for field, so a field added to one needs adding
 * to the other. The tag arrays are reference types, so after either call the ball and this asset
 * hold the same array objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class BallSettingsSO : ScriptableObject
{
    /// <summary>
    /// The same array object is handed to every ball that SetBall is applied to, so changing its
    /// elements through one ball changes them for all of those balls and for this asset.
    /// </summary>
    public string[] destroySelfTags;
    public string[] killSelfTags;
    /// <summary>
    /// Дополнительное усилие на полете
    /// </summary>
    public Vector3 flyingForceAddition;
    /// <summary>
    /// Дополнительное усилие на каждом update обнуляемое после
    /// </summary>
    public Vector3 constForceAddition;

    /// <summary>
    /// Written only to the Rigidbody's drag, never to a Ball field, and SaveBall reads it back from
    /// the Rigidbody.
    /// </summary>
    public float drag;
    public float timeToChangeStateToIdle = 1;
    public float timeToChangeStateToMove = 1;
    public float destroySelfInvisibleDelay = 1;
    public float maxFlyingTime = 3f;


    [Header ("Velocity settings")]
    public float maxVelocityMagnitude = 10f;
    public float stoppingVelocity = 0.05f;
    public float maxSlidingDownYVelocity = -0.1f;
    public float slidingDownAddition = 0.1f;
    public float customGravity = 0.1f;



    [Header ("Drag settings")]
    public float maxSlowingYVelocity = 0.15f;
    public float maxDrag = 5f;
    public float dragSlowingSpeed = 1f;

    [Header ("Angular drag")]
    public float maxAngularDrag = 5f;
    public float angularDragSlowingSpeed = 1f;

    [Header ("Rigidbody")]
    public bool useGravity = true;
    public float mass = 5f;
    public float angularDrag = 0.05f;

    /// <summary>
    /// Fills ball.rb from GetComponent when it is null; if the object has no Rigidbody at all, the
    /// four Rigidbody writes at the end throw.
    /// </summary>
    public void SetBall (Ball ball)
    {
        ball.timeToChangeStateToIdle = timeToChangeStateToIdle;
        ball.timeToChangeStateToMove = timeToChangeStateToMove;
        ball.maxVelocityMagnitude = maxVelocityMagnitude;
        ball.stoppingVelocity = stoppingVelocity;
        ball.slidingDownAddition = slidingDownAddition;
        ball.flyingForceAddition = flyingForceAddition;
        ball.constForceAddition = constForceAddition;
        ball.maxSlowingYVelocity = maxSlowingYVelocity;
        ball.maxAngularDrag = maxAngularDrag;
        ball.destroySelfTags = destroySelfTags;
        ball.customGravity = customGravity;
        ball.destroySelfInvisibleDelay = destroySelfInvisibleDelay;
        ball.killSelfTags = killSelfTags;
        ball.maxDrag = maxDrag;
        ball.dragSlowingSpeed = dragSlowingSpeed;
        ball.maxFlyingTime = maxFlyingTime;
        ball.maxSlidingDownYVelocity = maxSlidingDownYVelocity;

        if(ball.rb == null)
        {
            ball.rb = ball.GetComponent<Rigidbody>();
        }
        ball.rb.useGravity = useGravity;
        ball.rb.mass = mass;
        ball.rb.drag = drag;
        ball.rb.angularDrag = angularDrag;
    }

    public void SaveBall (Ball ball)
    {
        timeToChangeStateToIdle =  ball.timeToChangeStateToIdle;
        timeToChangeStateToMove = ball.timeToChangeStateToMove;
        maxVelocityMagnitude = ball.maxVelocityMagnitude ;
        stoppingVelocity = ball.stoppingVelocity;
        slidingDownAddition = ball.slidingDownAddition;
        flyingForceAddition = ball.flyingForceAddition;
        constForceAddition = ball.constForceAddition;
        maxSlowingYVelocity = ball.maxSlowingYVelocity;
        maxAngularDrag = ball.maxAngularDrag;
        destroySelfTags = ball.destroySelfTags;
        customGravity = ball.customGravity;
        destroySelfInvisibleDelay = ball.destroySelfInvisibleDelay;
        killSelfTags = ball.killSelfTags;
        maxDrag = ball.maxDrag;
        dragSlowingSpeed = ball.dragSlowingSpeed;
        maxFlyingTime = ball.maxFlyingTime;
        maxSlidingDownYVelocity = ball.maxSlidingDownYVelocity;

        // Looks the Rigidbody up directly instead of going through ball.rb, and leaves the four
        // physics fields unchanged when none is attached.
        Rigidbody rb = ball.GetComponent<Rigidbody>();
        if(rb != null)
        {
            useGravity = rb.useGravity;
            mass = rb.mass;
            drag = rb.drag;
            angularDrag = rb.angularDrag;
        }
    }
}
