/*
 * Drives a physics ball through idle, moving and inactive states, which Update checks every frame,
 * and reports state changes and destroy requests through two callbacks. Setup runs in order:
 * ManualAwake caches components, and ManualStart freezes the body and plays the start animation.
 * Leaving that animator state calls ManualStartEnd to release the body, and Strike then pushes it.
 * While moving, collision enter and exit keep a list of touched objects. An empty list means
 * flying, with a boost and a time limit; a non-empty list raises drag until the ball is slow long
 * enough to go idle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ball : MonoBehaviour
{
    public enum BallState
    {
        idle,
        moving,
        inactive
    }

    /// <summary>
    /// Non-null only when some GameController is active; the ball is then read from the level
    /// loaded by LevelsManager.
    /// </summary>
    public static Ball ActiveBall
    {
        get
        {
            if (GameController.ActiveGameController != null)
            {
                return LevelsManager.Instance.loadedLevel.gameController.ball;
            }
            return null;
        }
    }

    [SerializeField]
    private BallState state;
    public BallState State {
        get
        {
            return state;
        }
        set
        {
            // Setting the same state again does nothing. On a real change, the trail emission is
            // switched on only for moving, and then onStateChanged gets the old and new state.
            // Writes to the state field elsewhere skip both steps.
            BallState previous = state;
            state = value;
            if (value != previous)
            {
                if (moveEffect != null) {
                    moveEffectEmission = moveEffect.emission;
                    moveEffectEmission.enabled = value == BallState.moving;
                }

                if (onStateChanged != null)
                    onStateChanged(previous, state);
            }
        }
    }

    public int prefabId;
    public BallSettingsSO settings;
    public GameObject model;
    public ParticleSystem moveEffect;

    public bool debug;

    /// <summary>
    /// Added to the velocity every moving frame when settings.useGravity is off, and its direction
    /// also aims the flying boost.
    /// </summary>
    [ReadOnly] public Vector3 customGravityVelocity;

    [ConditionalHide("debug", false)] public float timeToChangeStateToIdle = 1f;
    [ConditionalHide("debug", false)] public float timeToChangeStateToMove = 1f;
    [ConditionalHide("debug", false)] public float destroySelfInvisibleDelay = 1f;
    [ConditionalHide("debug", false)] public float maxFlyingTime = 3f;
    [Header("Velocity settings")]
    [ConditionalHide("debug", false)] public float maxVelocityMagnitude = 10;
    /// <summary>
    /// Compared with the squared speed, so the default 0.05 means a speed of about 0.22.
    /// </summary>
    [ConditionalHide("debug", false)] public float stoppingVelocity = 0.05f;
    [ConditionalHide("debug", false)][Space] public float maxSlidingDownYVelocity = -0.1f;
    [ConditionalHide("debug", false)][Space] public float slidingDownAddition = 0.1f;
    [ConditionalHide("debug", false)][Space] public float customGravity = 0.1f;
    [Header("Drag settings")]
    [ConditionalHide("debug", false)] public float maxSlowingYVelocity = 0.15f;
    [ConditionalHide("debug", false)] public float maxDrag = 5f;
    [ConditionalHide("debug", false)] public float dragSlowingSpeed = 1f;
    [Header("Angular drag")]
    [ConditionalHide("debug", false)] public float maxAngularDrag = 5f;
    [ConditionalHide("debug", false)] public float angularDragSlowingSpeed = 1f;

    [ConditionalHide("debug", false)] public string[] destroySelfTags;
    [ConditionalHide("debug", false)] public string[] killSelfTags;

    [HideInInspector]
    public Rigidbody rb;
    [HideInInspector]
    public Animator animator;
    [HideInInspector]
    public Collider collider;

    [ConditionalHide("debug", false)] public Vector3 flyingForceAddition;
    [ConditionalHide("debug", false)] public Vector3 constForceAddition;

    public Action<BallState, BallState> onStateChanged;
    public Action<bool> onDestroySelfCollided;

    /// <summary>
    /// -1 means ManualStart has not yet created the list.
    /// </summary>
    public int CollidedCount
    {
        get {
            if (collidedObjects != null)
                return collidedObjects.Count;
            else
                return -1;
        } 
    }

    private bool striked = false;
    private float timeToIdle = 0f;
    private float timeToMove = 0f;
    private float invisibleTime = 0f;
    private float flyingTime;

    private List<GameObject> collidedObjects;

    private bool startAnimationActive;
    /// <summary>
    /// Set when contacts were forced from an overlap test, so that the next real collision starts
    /// from an empty list.
    /// </summary>
    private bool clearCollidedListOnNextCollision;

    private ParticleSystem.EmissionModule moveEffectEmission;
    private Transform effectTransform;

    private SphereCollider sphereCollider;

    /// <summary>
    /// Reset at the start of each Update and set only in a frame where drag is being raised.
    /// </summary>
    public bool dragDumping;

    /// <summary>
    /// Must run before ManualStart, which uses rb and animator. Any exception is reported by
    /// message rather than thrown, and settings.SetBall gets this ball once its components are
    /// cached.
    /// </summary>
    public void ManualAwake()
    {
        try
        {
            sphereCollider = GetComponent<SphereCollider>();
            collider = GetComponent<Collider>();
            animator = GetComponentInChildren<Animator>();
            rb = GetComponent<Rigidbody>();

            SetMoveEffect();
            settings.SetBall(this);
        }
        catch (Exception ex)
        {
            FirebaseController.Instance.LogErrorShown(ex.Message);
        }
    }

    public void SetMoveEffect()
    {
        if (moveEffect != null)
        {
            effectTransform = moveEffect.transform;
            moveEffectEmission = moveEffect.emission;
            moveEffectEmission.enabled = false;
        }
    }

    public void ManualStart()
    {
        try
        {
            clearCollidedListOnNextCollision = false;
            collidedObjects = new List<GameObject>();
            flyingTime = 0;
            striked = false;
            // Keeps the ball still while the start animation plays; ManualStartEnd lifts this.
            rb.constraints = RigidbodyConstraints.FreezeAll;
            LevelsManager.LoadedLevel.shadow.gameObject.SetActive(true);
            animator.SetBool("Fall", false);
            animator.Play("Start", 0);
            startAnimationActive = true;
        }
        catch (Exception ex)
        {
            FirebaseController.Instance.LogErrorShown(ex.Message);
        }
    }

    public void ManualStartEnd()
    {
        try
        {
            rb.constraints = RigidbodyConstraints.None;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            invisibleTime = -1;
            enabled = true;
            // Writes the field directly, so onStateChanged is not raised and the trail stays as it
            // was. invisibleTime -1 stops the offscreen timer until OnBecameInvisible fires.
            state = BallState.moving;
            startAnimationActive = false;
        }
        catch (Exception ex)
        {
            FirebaseController.Instance.LogErrorShown(ex.Message);
        }
    }

    public void Strike(Vector3 force, ForceMode forceMode)
    {
        // striked gates the trail in MovingBehaviour, and State goes through the setter so
        // listeners hear the change.
        striked = true;
        rb.constraints = RigidbodyConstraints.None;

        rb.AddForce(force, forceMode);
        State = BallState.moving;
    }

    private void Update()
    {
        dragDumping = false;
        switch (state)
        {
            case BallState.idle:
                IdleBehaviour();
                break;
            case BallState.moving:
                MovingBehaviour();
                break;
            case BallState.inactive:
                {
                    // The enabled check makes this block run once, because disabling the component
                    // stops further Updates.
                    if (enabled)
                    {
                        rb.velocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                        rb.constraints = RigidbodyConstraints.FreezeAll;
                        LevelsManager.LoadedLevel.shadow.gameObject.SetActive(false);

                        enabled = false;
                    }
                }
                break;
        }
    }

    private void LateUpdate()
    {
        if (moveEffect != null && state == BallState.moving)
            effectTransform.LookAt(effectTransform.position + rb.velocity * 10f);
    }

    private void IdleBehaviour()
    {
        // The squared speed must stay above stoppingVelocity for timeToChangeStateToMove seconds,
        // and any slower frame restarts the count. Drag values are restored from settings before
        // the switch.
        if (rb.velocity.sqrMagnitude > stoppingVelocity)
        {
            timeToMove += Time.deltaTime;
            if (timeToMove >= timeToChangeStateToMove)
            {
                timeToMove = 0;
                rb.angularDrag = settings.angularDrag;
                rb.drag = settings.drag;
                State = BallState.moving;
            }    
        }
        else
        {
            timeToMove = 0;
        }
    }

    private void MovingBehaviour()
    {
        float sqrVelocity = rb.velocity.sqrMagnitude;
        // Going idle needs both low speed and at least one touching object, so a slow ball in the
        // air keeps moving. With the defaults it must stay slow for 1 second; after that it is
        // frozen and its drag is restored.
        if (sqrVelocity <= stoppingVelocity && collidedObjects != null && collidedObjects.Count != 0)
        {
            timeToIdle += Time.deltaTime;
            if (timeToIdle >= timeToChangeStateToIdle)
            {
                timeToIdle = 0;
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.constraints = RigidbodyConstraints.FreezeAll;
                rb.angularDrag = settings.angularDrag;
                rb.drag = settings.drag;
                State = BallState.idle;
            }
        }
        else
        {
            // Below y -50 the destroy request is sent, but the rest of the frame's velocity work
            // still runs.
            if (transform.position.y < -50)
            {
                OnDestroySelf(false);
            }
            timeToIdle = 0;

            Vector3 velocityAddition = Vector3.zero;
            // -1 means visible. From 0 it counts offscreen seconds, and after
            // destroySelfInvisibleDelay (1 by default) the request is sent once and the frame
            // ends.
            if (invisibleTime >= 0)
            {
                invisibleTime += Time.deltaTime;

                if (invisibleTime >= destroySelfInvisibleDelay)
                {
                    OnDestroySelf(false);
                    invisibleTime = -1;
                    return;
                }
            }

            if (moveEffect != null)
            {
                moveEffectEmission = moveEffect.emission;
                // With stoppingVelocity 0.05, the trail shows only at a squared speed of 0.125 or
                // more, and only after a Strike.
                moveEffectEmission.enabled = sqrVelocity >= (stoppingVelocity * 2.5f) && striked;
            }

            if (collidedObjects.Count == 0) // Если мяч никуда не врезался - летит, не касается земли, плитки, трамплина
            {
                FlyingBehaviour(ref velocityAddition);
            } else {
                flyingTime = 0f;
                // While touching something and not rising faster than maxSlowingYVelocity, drag
                // and angular drag grow at their rate per second. The limit is checked before
                // adding, so the last step can pass the maximum.
                if (rb.velocity.y < maxSlowingYVelocity)
                {
                    if (rb.angularDrag < maxAngularDrag)
                    {
                        rb.angularDrag += angularDragSlowingSpeed * Time.deltaTime;
                    }
                    if (rb.drag < maxDrag)
                    {
                        dragDumping = true;
                        rb.drag += dragSlowingSpeed * Time.deltaTime;
                    }
                }

                // Applies only when falling faster than 0.1 per second with the defaults; a
                // slidingDownAddition of 0 turns it off.
                if (rb.velocity.y < maxSlidingDownYVelocity && slidingDownAddition != 0)
                {
                    rb.velocity += rb.velocity.Y() * slidingDownAddition;
                }
            }

            if (!settings.useGravity)
                velocityAddition += customGravityVelocity;

            // Custom gravity and the flying boost arrive through velocityAddition, and the sum is
            // then capped at maxVelocityMagnitude, 10 by default.
            rb.velocity += constForceAddition + velocityAddition;
            rb.velocity = Vector3.ClampMagnitude(rb.velocity, maxVelocityMagnitude);
        }
    }

    private void FlyingBehaviour(ref Vector3 velocityAddition)
    {
        flyingTime += Time.deltaTime;
        // After maxFlyingTime seconds without contact, a sphere 0.01 larger than the collider
        // checks for missed contacts. Hits other than the ball itself are handled as collisions;
        // no hit sends the destroy request. The timer then restarts.
        if (flyingTime > maxFlyingTime)
        {
            Collider[] overlappedColliders = Physics.OverlapSphere(transform.position, sphereCollider.radius + 0.01f, GameController.ActiveGameController.checkBallMask);
            if (System.Array.Exists(overlappedColliders, c => c.gameObject != gameObject))
            {
                clearCollidedListOnNextCollision = true;
                int count = 0;
                for (int i = 0; i < overlappedColliders.Length; i++)
                {
                    if (overlappedColliders[i].gameObject != gameObject)
                    {
                        HandleCollidedGameObject(overlappedColliders[i].gameObject);
                        Cheats.Instance.Log("Forced collisiion handling: " + count.ToString() + " " + 
                                            overlappedColliders[i].gameObject.name, this, "yellow");
                        count++;
                    }
                }
            }
            else
            {
                OnDestroySelf(false);
            }
            flyingTime = 0f;
        }
        // With engine gravity, the boost is an acceleration force. Otherwise, the y of
        // flyingForceAddition is added along the custom gravity direction.
        if (settings.useGravity)
            rb.AddForce(flyingForceAddition, ForceMode.Acceleration);
        else {
            velocityAddition += customGravityVelocity.normalized * flyingForceAddition.y;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Drops the objects that a forced overlap check recorded.
        if (clearCollidedListOnNextCollision)
        {
            Cheats.Instance.Log("Collided objects list cleared OnCollisionEnter", this, "yellow");
            collidedObjects.Clear();
            clearCollidedListOnNextCollision = false;
        }

        HandleCollidedGameObject(collision.gameObject, collision);
    }

    private void HandleCollidedGameObject(GameObject go, Collision collision = null)
    {
        // destroySelfTags are checked before killSelfTags. A kill tag also calls SetSplash with
        // the collision, which is null for forced handling. Either match ends handling, so the
        // object is not recorded.
        for (int i = 0; i < destroySelfTags.Length; i++)
        {
            if (go.CompareTag(destroySelfTags[i]))
            {
                OnDestroySelf(false);
                return;
            }
        }

        for (int i = 0; i < killSelfTags.Length; i++)
        {
            if (go.CompareTag(killSelfTags[i]))
            {
                GameController.ActiveGameController.SetSplash(collision);
                OnDestroySelf(false);
                return;
            }
        }

        // No hit sound plays while the start animation runs.
        if (!startAnimationActive)
        {
            SoundsManager.Instance.PlaySoundType(SoundType.ballHit);
        }

        if (collidedObjects != null)
        {
            // Each object is recorded once and OnCollisionExit removes it, so the list holds the
            // current contacts.
            if (!collidedObjects.Contains(go))
            {
                collidedObjects.Add(go);
            }
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collidedObjects != null)
            collidedObjects.Remove(collision.gameObject);
    }

    public void OnDestroySelf(bool reset = true)
    {
        // Only a moving ball reports, so requests while idle or inactive are dropped. Every call
        // in this class passes false.
        if (onDestroySelfCollided != null && state == BallState.moving)
            onDestroySelfCollided(reset);
    }

    /// <summary>
    /// These Unity callbacks drive the offscreen timer that MovingBehaviour reads.
    /// </summary>
    public void OnBecameInvisible() => invisibleTime = 0;
    
    public void OnBecameVisible() => invisibleTime = -1;

    private void OnDestroy()
    {
        // Goes through the setter so that onStateChanged listeners see inactive when the ball is
        // destroyed.
        State = BallState.inactive;
    }
}
