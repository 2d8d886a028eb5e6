/*
 * Runs the shooting loop of a level. While the player drags, PointerHandler events drive an
 * on-screen arrow and force gauge; a finished drag becomes a direction and force applied to the
 * Ball. Ball state changes decide whether the level is lost, the ball is reset, or the camera
 * shifts. ManualAwake must run before any pointer or ball event, since it creates transpRenderers,
 * caches the camera and UI references, and subscribes the handlers; Unsubscibe detaches them. When
 * the ball does not use built-in gravity, Update steers a custom gravity toward gravityCenter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour
{
    [ReadOnly]
    public float strikeForce;
    public bool debug;

    [ConditionalHide("debug")]
    public float minForce;
    [ConditionalHide("debug")]
    public float maxForce;

    [ConditionalHide("debug")]
    public ForceMode forceMode;
    [ConditionalHide("debug")]
    public float screenWhidthPartToMaxForce = 0.33f;

    [ConditionalHide("debug")]
    public LayerMask directionRaycasMask;
    [ConditionalHide("debug")]
    public LayerMask checkBallMask;
    [ConditionalHide("debug")]
    public LayerMask transparencyMask;
    [ConditionalHide("debug")]
    public Material defaultMaterial;
    [ConditionalHide("debug")]
    public Material transpMaterial;
    [ConditionalHide("debug")]
    public float checkBallRate = 2f;

    public bool xzAim = true;

    [ReadOnly][SerializeField]
    int remainningStrikes;
    [HideInInspector]
    public int strikesCount = 3;
    public Transform gravityCenter;
    public float gravityAimOffset;
    [ReadOnly]
    public Vector2 pointerOffset;

    [HideInInspector]
    public Ball ball;

    [HideInInspector]
    public PointerHandler pointerHandler;
    public GameControllerSO settins;
    [HideInInspector]
    public ParticleSystem splash;
    float forceFillAmount = 0;
    Camera mainCamera;
    Coroutine rotateCoroutine, checkCoroutine, resetCoroutine;
    List<MeshRenderer> transpRenderers;
    WaitForEndOfFrame endFrame = new WaitForEndOfFrame();

    Vector3 pointedStartPosition, gravityDirection;
    Vector3 dragStartPosition;
    Transform arrow;
    UnityEngine.UI.Image forceFillImage;
    
    Plane[] planes;
    int screenWidth;
    AnimationCurve forceFillCurve;

    /// <summary>
    /// Returns null while no level is loaded.
    /// </summary>
    public static GameController ActiveGameController
	{
		get
		{
            if(LevelsManager.LoadedLevel != null)
            {
                return LevelsManager.Instance.loadedLevel.gameController;
            }

            return null;
		}
	}

    public void ManualAwake()
    {
        // Each call adds the handlers again, so a second call without Unsubscibe makes every event
        // fire them twice.
        transpRenderers = new List<MeshRenderer>();
        pointerHandler.onDragEnded += OnBallDragged;
        pointerHandler.onPointerExit += EnableArrow;
        pointerHandler.onPoiterEnter += DisableArrow;
        pointerHandler.onMouseDown += SavePointerStarPositon;

        ball.onStateChanged += OnBallStateChanged;
        ball.onDestroySelfCollided += ResetBall;

        mainCamera = Camera.main;
        screenWidth = Screen.width;
        arrow = UiController.Instance.arrow;
        forceFillImage = UiController.Instance.forceFillImage;
        forceFillCurve = UiController.Instance.forceFillCurve;
        settins.SetGameController(this);
    }

    public void ManualStart()
    {

        remainningStrikes = strikesCount;
        pointerHandler.GetComponent<Follow>().Target = ball.transform;
        UiController.Instance.SetMaxStikes(strikesCount);
        // With built-in gravity, down is fixed once here. Otherwise Update sets it every frame.
        if(ball.settings.useGravity)
         LevelsManager.Instance.colliderHelper.downVector = Vector3.down;
        DisableArrow();
    }

    void SavePointerStarPositon(Vector2 startPosition)
    {
        dragStartPosition = startPosition;
    }

    void OnBallDragged(Vector2 startPosition, Vector2 endPosition)
    {
        // A drag released with no strikes left ends the level instead of shooting.
        if(remainningStrikes > 0)
        {
            CalculateStrike(startPosition, endPosition);
        }
        else
        {
            Lose();
        }
    }

    void CalculateStrike(Vector2 startPosition, Vector2 endPosition)
    {
        // Both the release point and the press point must hit directionRaycasMask within 100
        // units, or no strike happens. The ball is sent from the release point toward the press
        // point, opposite to the drag.
        var ray = mainCamera.ScreenPointToRay(endPosition);

        RaycastHit hit;
        if(Physics.Raycast(ray, out hit, 100, directionRaycasMask))
        {
            var worldGlobalEndPosition = hit.point;
            ray = mainCamera.ScreenPointToRay(startPosition);
            if(Physics.Raycast(ray, out hit, 100, directionRaycasMask))
            {
                pointedStartPosition = hit.point;
                // Force is the gauge's share of maxForce, clamped. For example, with min 2 and max
                // 10, fill 0.1 gives 1 and is raised to 2, while fill 1.5 gives 15 and is cut to
                // 10.
                strikeForce = Mathf.Clamp(maxForce * forceFillAmount, minForce, maxForce);
                if(ball.settings.useGravity && xzAim)
                {
                    Strike((pointedStartPosition.XZ() - worldGlobalEndPosition.XZ()).normalized);
                }
                else
                {
                    // gravityDirection is assigned only in Update under custom gravity. With
                    // built-in gravity and xzAim off it stays zero, so the offset adds nothing.
                    Strike((pointedStartPosition - worldGlobalEndPosition + gravityAimOffset * gravityDirection).normalized);
                }
            }
        }
        
        // This must stay after the force computation because it zeroes forceFillAmount.
        DisableArrow();
    }

    void OnBallStateChanged(Ball.BallState prevState, Ball.BallState currState)
    {
        if(pointerHandler != null)
        {
            // The pointer handler is active only while the ball is idle, so aiming is possible
            // only between shots.
            pointerHandler.gameObject.SetActive(currState == Ball.BallState.idle);
            if(pointerHandler.tutor != null)
            {
                pointerHandler.tutor.SetActive(currState == Ball.BallState.idle);
            }
        }

        if(currState == Ball.BallState.idle)
        {
            if(remainningStrikes <= 0)
            {
                Lose();
            }
            else
            {
                LevelsManager.Instance.colliderHelper.RotateToGround();

                // A ball outside the helping camera's view is reset as a death, and the visibility
                // check and camera shift are skipped.
                if(!CheckBallOnCameraEdge())
                {
                    if(checkCoroutine != null) StopCoroutine(checkCoroutine);
                    checkCoroutine = StartCoroutine(CheckVisible());
                    LevelsManager.Instance.cameraController.CalculateSide(mainCamera.WorldToScreenPoint(ball.transform.position));
                    LevelsManager.Instance.cameraController.StartShifting(mainCamera.WorldToScreenPoint(ball.transform.position));
                }
            }
        }
        else
        {
            // Leaving idle restores the default material on every renderer made transparent, then
            // forgets them.
            for(int i = 0; i < transpRenderers.Count; i++)
            {
                transpRenderers[i].material = defaultMaterial;
            }
            transpRenderers.Clear();

            if(currState == Ball.BallState.inactive)
            {
                DisableArrow();
            }
			// An exception while stopping the check is only logged, so the state change still
			// completes.
			try
			{
            	if(checkCoroutine != null) StopCoroutine(checkCoroutine);
			}
			catch(System.Exception e)
            {
                Debug.Log("Catchced: \n" + e, this);
            }
        }
    }

    /// <summary>
    /// Casts from the camera toward the ball against transparencyMask. Hits that are closer than
    /// the ball and not the ball itself get transpMaterial on all of their child MeshRenderers. The
    /// renderers are recorded so the next non-idle state restores them.
    /// </summary>
    public void SetTransparentMaterial()
    {
        var ray = new Ray(mainCamera.transform.position, ball.transform.position - mainCamera.transform.position);
        float dist;
        dist = (ball.transform.position - mainCamera.transform.position).magnitude;
        RaycastHit[] hits = Physics.RaycastAll(ray, 100, transparencyMask);
        if(hits != null && hits.Length > 0)
        {
            for(int i = 0; i < hits.Length; i++)
            {
                
                if(hits[i].collider.gameObject != ball.gameObject)
                {
                    if((hits[i].point - mainCamera.transform.position).magnitude < dist)
                    {
                        var rends = hits[i]
                        .collider.GetComponentsInChildren<MeshRenderer>();

                        for(int j = 0; j < rends.Length; j ++)
                        {
                            
                            rends[j].material = transpMaterial;
                            
                        }
                        transpRenderers.AddRange(rends);
                    }
                }
            }
        }
    }

    void ResetBall(bool reset = true)
    {
        // The ball is made inactive before anything else, including when the rest of the method
        // throws.
        ball.State = Ball.BallState.inactive;
		try
		{
	        if(reset)
            {
	            // A non-death reset gives the strike back.
	            remainningStrikes++;
	            UiController.Instance.SetStikes(remainningStrikes);
	        }
            else
            {
                // Deaths are counted per level under a one-based key. currentLevel 0 uses
                // DeathCount_1, and a stored 2 becomes 3 before it is logged.
                int level = LevelsManager.Instance.currentLevel + 1;
                int deathCount = PlayerPrefs.GetInt("DeathCount_" + level.ToString(), 0);
                deathCount++;
                PlayerPrefs.SetInt("DeathCount_" + level.ToString(), deathCount);

                FirebaseController.Instance.LogPlayerDies(level, deathCount);
            }
            // Only one reset runs at a time; a pending one is replaced.
            if(resetCoroutine != null) StopCoroutine(resetCoroutine);
            resetCoroutine = StartCoroutine(ResetBallCoroutine());
		}
		catch(System.Exception e)
        {
            Debug.Log("Catchced: \n" + e, this);
        }
    }

    IEnumerator ResetBallCoroutine()
    {
        // The reset spans two frames: it waits a frame, moves the ball 1000 units up, waits again,
        // then places it at the level's start and restarts it.
        yield return null;
        ball.transform.position = ball.transform.position + Vector3.up * 1000;     
        yield return null;        
        var trans = LevelsManager.LoadedLevel.GetBallStartTransform();
        ball.transform.SetPositionAndRotation(trans.position, trans.rotation);
        ball.ManualStart();
        resetCoroutine = null;
    }

	#region Ball code

	bool CheckBallOnCameraEdge()
	{
		  // TestPlanesAABB fails only when the collider bounds lie wholly outside the frustum. A
		  // true result here means the ball was reset.
		  planes = GeometryUtility.CalculateFrustumPlanes(LevelsManager.Instance.helpingCamera);
		if(!GeometryUtility.TestPlanesAABB(planes, ball.collider.bounds))
		{
			ResetBall(false);
			return true;
		}
		return false;
	}

	public void Lose()
	{
		LevelsManager.Instance.Lose();
	}

	#endregion

  #region  Pointer

  /// <summary>
  /// Runs when the pointer leaves the handler. It places the arrow at the ball's screen point and
  /// restarts aiming from startPosition. It also stops the visibility check, so the ball is not
  /// reset while the player aims.
  /// </summary>
  void EnableArrow(Vector2 startPosition)
  {
    arrow.gameObject.SetActive(true);
    UiController.Instance.arrowClone.gameObject.SetActive(true);
    arrow.position = Camera.main
    .WorldToScreenPoint(ball.transform.position);
    arrow.position = arrow.position.XY();
    if(rotateCoroutine != null) StopCoroutine(rotateCoroutine);
    rotateCoroutine = StartCoroutine(RotateArrow(startPosition));
    if(checkCoroutine != null)
    {
		StopCoroutine(checkCoroutine);
		checkCoroutine = null;
    }
  }

  void DisableArrow(Vector2 startPosition)
  {
    DisableArrow();
  }

  /// <summary>
  /// Pointer re-entry also lands here. Re-entering before release zeroes forceFillAmount, so that
  /// shot uses minForce.
  /// </summary>
  void DisableArrow()
  {
	  try{
    if(rotateCoroutine != null) StopCoroutine(rotateCoroutine);
    rotateCoroutine = null;
    if(arrow != null)
    {    
      arrow.gameObject.SetActive(false);
      if(forceFillImage != null)
      {
        forceFillImage.fillAmount = 0f;
      }
      forceFillAmount = 0f;
      UiController.Instance.SetFillImages(0);
    }
    UiController.Instance.arrowClone.gameObject.SetActive(false);
	  }
	  catch (System.Exception e)
	  {
		  Debug.Log("Catched:\n" + e);
	  }
  }

  IEnumerator RotateArrow(Vector2 startPosition)
  {
    // The gauge fills over a fraction of screen width. At 1080 px and 0.33 that is 356.4 px, so a
    // 178 px drag with zero pointerOffset gives 0.5 before the curve is applied. The value is not
    // clamped here.
    var pixelsToMaxForce = screenWidth * screenWhidthPartToMaxForce;
    var fillAmount = 0f;
    var direction = new Vector2();
    Vector3 mouseWorldPostion = Vector3.zero;
    Vector3 dragStartWorldPosition = Vector3.zero;
    while(true)
    {
      var mousePosition = Input.mousePosition;

      var ray = mainCamera.ScreenPointToRay(mousePosition);
      RaycastHit hit;
      // Gauge values update only while the pointer ray hits directionRaycasMask; otherwise the
      // previous values stay.
      if(Physics.Raycast(ray, out hit, 100, directionRaycasMask))
      {
        mouseWorldPostion = hit.point;
        fillAmount = ((Vector2) mousePosition - startPosition + pointerOffset).magnitude/pixelsToMaxForce;
        forceFillAmount = forceFillCurve.Evaluate(fillAmount);
        if(forceFillImage != null)
        {
          forceFillImage.fillAmount = fillAmount;
        }
        UiController.Instance.SetFillImages(fillAmount);
        ray = mainCamera.ScreenPointToRay(startPosition);

            if(Physics.Raycast(ray, out hit, 100, directionRaycasMask))
            {
                dragStartWorldPosition = hit.point;
            }
      }

      yield return endFrame;
      // The world drag direction is projected 2 units from the ball and back to screen space. The
      // arrow's up axis then follows the drag, which is the reverse of the direction the shot
      // later uses.
      var dir = (mouseWorldPostion - dragStartWorldPosition).normalized;
      var point = ball.transform.position + dir * 2f;
      ray = new Ray(mainCamera.transform.position, point - mainCamera.transform.position);
      if(Physics.Raycast(ray, out hit, 100, directionRaycasMask))
      {
          direction = mainCamera.WorldToScreenPoint(hit.point) - mainCamera.WorldToScreenPoint(ball.transform.position);
      }

      arrow.position = Camera.main
	  .WorldToScreenPoint(ball.transform.position).XY();

      arrow.rotation = Quaternion.LookRotation(this.transform.forward, direction);

      yield return null;
    }
  }

    #endregion

  #region Checking

  /// <summary>
  /// The first check runs at once, then one runs every checkBallRate seconds. If the camera-to-ball
  /// ray first hits something other than the ball, the ball counts as hidden and is reset as a
  /// death. A miss does nothing.
  /// </summary>
  IEnumerator CheckVisible()
  {
    while(true)
    {
        var ray = new Ray(mainCamera.transform.position, ball.transform.position - mainCamera.transform.position);
        RaycastHit hit;
        if(Physics.Raycast(ray, out hit, 100, checkBallMask))
        {
            if(hit.collider.gameObject != ball.gameObject)
                ResetBall(false);
        }
      yield return new WaitForSeconds(checkBallRate);
    }
  }

  #endregion

    void Strike(Vector3 direction)
    {
        // The counter can reach zero. The next idle state or release then calls Lose.
        remainningStrikes --;
        UiController.Instance.SetStikes(remainningStrikes);
        ball.Strike(direction * strikeForce, forceMode);
        SoundsManager.Instance.PlaySoundType(SoundType.strike);
        RecordsCounter.OnStrike();
    }

    public void SetSplash(Collision collision)
    {
        // Uses the first contact's point and normal. A null collision is ignored.
        if(collision != null)
        {
            var particle = LevelsManager.Instance.splash;
            particle.transform.position = collision.contacts[0].point;
            particle.transform.rotation = Quaternion.LookRotation(collision.contacts[0].normal);
            particle.Play();
        }            
    }
    #region gravity

    void Update()
    {
        if(ball != null)
        {
            // Gravity toward gravityCenter is recomputed every frame, shared with the collider
            // helper, and scaled by the ball's customGravity. gravityCenter must be assigned in
            // this mode.
            if(!ball.settings.useGravity)
            {
                gravityDirection = (gravityCenter.position - ball.transform.position).normalized;
                LevelsManager.Instance.colliderHelper.downVector = gravityDirection;
                ball.customGravityVelocity = gravityDirection * ball.customGravity;
            }
        }
    }
    #endregion

    /// <summary>
    /// Removes exactly the handlers ManualAwake added. Each side is skipped when its object is
    /// null.
    /// </summary>
    public void Unsubscibe()
	{
        if(pointerHandler != null)
        {
		    pointerHandler.onDragEnded -= OnBallDragged;
		    pointerHandler.onPointerExit -= EnableArrow;
		    pointerHandler.onPoiterEnter -= DisableArrow;
		    pointerHandler.onMouseDown -= SavePointerStarPositon;
        }
        if(ball != null)
        {
		    ball.onStateChanged -= OnBallStateChanged;
		    ball.onDestroySelfCollided -= ResetBall;
        }
	}

}
