/*
 * Shifts the camera to keep the ball away from the screen edges while the player aims, and flies
 * it to given transforms. On pointer down, CalculateSide marks which sides the ball lies beyond a
 * margin. StartShifting then runs a coroutine that slides the camera's local position until the
 * ball is back inside or a shift limit is reached, and drag end slides it back to zero. A
 * move-and-rotate in progress blocks shifting and cancels any reset. ManualStart sets the margins
 * and must run before the first pointer down.
 */
using System.Collections;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private Transform tr;
    public PointerHandler pointerHandler;

    [ReadOnly] [SerializeField] Vector2 startPos;

    private Camera camera;
    private Coroutine shiftCoroutine, resetCoroutine, moveRotCoroutine;

    private float minX, maxX, minY, maxY;

    public float additionalShift = 0.01f;

    public float shiftSpeed = 10;
    public float maxShiftAmount = 10;

    public float moveSpeed = 1;
    public float rotationSpeed = 1;

    private void Awake()
    {
        tr = transform;
        camera = GetComponent<Camera>();
    }

    private void Start()
    {
        // pointerHandler is dereferenced here, so it must be assigned before Start.
        pointerHandler.onMouseDown += CalculateSide;
        pointerHandler.onDragEnded += ResetPosition;
    }

    public void ManualStart()
    {
        // For a 1080 by 1920 screen with a part of 0.1 and additionalShift 0.01, minX = 108 + 10.8
        // = 118.8 and maxX = 961.2. minY reuses the width-based 118.8, so maxY = 1801.2.
        minX = Screen.width * GameController.ActiveGameController.screenWhidthPartToMaxForce + Screen.width * additionalShift;
        minY = minX;
        maxX = Screen.width - minX;
        maxY = Screen.height - minY;
    }

    public void MoveAndRotateTowards(Transform target, System.Action onDoneCallback = null)
    {
        if (moveRotCoroutine != null)
        {
            StopCoroutine(moveRotCoroutine);
        }
        if (resetCoroutine != null)
        {
            StopCoroutine(resetCoroutine);
            resetCoroutine = null;
        }
        moveRotCoroutine = StartCoroutine(MoveRotateCoroutine(target, onDoneCallback));
    }

    private IEnumerator MoveRotateCoroutine(Transform target, System.Action onDoneCallback = null)
    {
        Vector3 targetPos = target.position;
        Quaternion targetRot = target.rotation;

        // The target pose is captured once, but the loop checks the live target and ends as soon
        // as either position or rotation matches. Lerp by speed times deltaTime closes a share of
        // the gap each frame, so the approach slows near the end.
        while (target != null 
            && tr.position != target.position 
            && tr.rotation != target.rotation)
        {
            yield return null;
            tr.position = Vector3.Lerp(tr.position, targetPos, moveSpeed * Time.deltaTime);
            tr.rotation = Quaternion.Lerp(tr.rotation, targetRot, rotationSpeed * Time.deltaTime);
        }
        moveRotCoroutine = null;

        if (onDoneCallback != null)
            onDoneCallback();
    }

    public void CalculateSide(Vector2 startPosition)
    {
        // Each axis of startPos becomes -1 below the min margin, 1 above the max margin and 0
        // inside; for example, a ball at x 50 with minX 118.8 gives x -1.
        Vector3 ballPosInScreenCoords = camera.WorldToScreenPoint(GameController.ActiveGameController.ball.transform.position).XY();
        startPos = Vector2.zero;
        if (ballPosInScreenCoords.x < minX)
        {
            startPos.x = -1;
        }
        else if (ballPosInScreenCoords.x > maxX)
        {
            startPos.x = 1;
        }

        if (ballPosInScreenCoords.y < minY)
        {
            startPos.y = -1;
        }
        else if (ballPosInScreenCoords.y > maxY)
        {
            startPos.y = 1;
        }
    }

    public void StartShifting(Vector2 startPosition)
    {
        // While a move-and-rotate runs, the press is ignored and the material is not changed.
        if (moveRotCoroutine != null)
            return;
        if (startPos != Vector2.zero)
        {
            if (resetCoroutine != null)
                StopCoroutine(resetCoroutine);
            if (shiftCoroutine != null)
                StopCoroutine(shiftCoroutine);
            shiftCoroutine = StartCoroutine(ShiftCoroutine(startPosition));
        }
        else
        {
            GameController.ActiveGameController.SetTransparentMaterial();
        }
    }

    private IEnumerator ShiftCoroutine(Vector2 _startPosition)
    {
        GameController gameController = GameController.ActiveGameController;
        Vector3 direction = Vector3.zero;

        Vector3 targetBallPos = Vector3.zero;
        Transform ballTransform = Ball.ActiveBall.transform;

        #region Сalculating target ball screen position
        if (startPos.x != 0) {
            if (startPos.x == 1)
                targetBallPos.x = maxX;
            else
                targetBallPos.x = minX;
        }
        if (startPos.y != 0)
        {
            if (startPos.y == 1)
                targetBallPos.y = maxY;
            else
                targetBallPos.y = minY;
        }
        #endregion

        // Pointer input is off during the shift and comes back only when both axes count as
        // arrived.
        pointerHandler.gameObject.SetActive(false);
        while (true)
        {
            yield return null;
            Vector3 ballScreenPosition = camera.WorldToScreenPoint(ballTransform.position).XY();

            bool ballXArrived = true;
            bool ballYArrived = true;

            // An axis with startPos 0 counts as arrived; otherwise it arrives once the ball is no
            // longer past the margin on its side.
            if (startPos.y != 0)
            {
                if (startPos.y > 0)
                {
                    if (ballScreenPosition.y > maxY)
                    {
                        ballYArrived = false;
                    }
                }
                else
                {
                    if (ballScreenPosition.y < minY)
                    {
                        ballYArrived = false;
                    }
                }
            }
            // Horizontal correction is handled only once the vertical one has arrived.
            if (startPos.x != 0 && ballYArrived)
            {
                if (startPos.x > 0)
                {
                    if (ballScreenPosition.x > maxX)
                    {
                        ballXArrived = false;
                        direction.x = 1;
                    }
                }
                else
                {
                    if (ballScreenPosition.x < minX)
                    {
                        ballXArrived = false;
                        direction.x = -1;
                    }
                }
            }

            if (ballXArrived && ballYArrived)
            {
                pointerHandler.gameObject.SetActive(true);
                GameController.ActiveGameController.SetTransparentMaterial();
                yield break;
            }

            // z heads for -maxShiftAmount, or half that when only x is left. Once z is within 0.05
            // of the limit, the y side is dropped by zeroing startPos.y, so later frames treat it
            // as arrived.
            if (Mathf.Abs(tr.localPosition.z) + 0.05 >= maxShiftAmount && !ballYArrived)
            {
                ballYArrived = true;
                direction.z = 0;
                startPos.y = 0;
            } else {
                direction.z = -1;
                if (!ballXArrived)
                {
                    if (ballYArrived)
                    {
                        direction.z /= 2;
                    }
                }
            }

            // The same limit applies to x: past it, x is dropped and startPos.x is zeroed.
            if (Mathf.Abs(tr.localPosition.x) + 0.05 >= maxShiftAmount && !ballXArrived)
            {
                ballXArrived = true;
                direction.x = 0;
                startPos.x = 0;
            }
            else
            {
                direction.x = ballXArrived ? 0 : direction.x;
            }

            // MoveTowards heads for direction times maxShiftAmount, so any component set to 0 is
            // pulled back toward 0 at the same speed.
            if (direction != Vector3.zero)
                tr.localPosition = Vector3.MoveTowards(tr.localPosition, direction * maxShiftAmount, shiftSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Matches the drag-ended event signature; only the start position is passed on, and it is not
    /// read.
    /// </summary>
    private void ResetPosition(Vector2 startPosition, Vector2 endPosition) => ResetPosition(startPosition);

    private void ResetPosition(Vector2 startPosition)
    {
        if (shiftCoroutine != null)
            StopCoroutine(shiftCoroutine);
        if (resetCoroutine != null)
            StopCoroutine(resetCoroutine);
        // Clears pointerOffset on the active GameController at each drag end.
        GameController.ActiveGameController.pointerOffset = Vector2.zero;

        resetCoroutine = StartCoroutine(ResetCoroutine());
    }

    private IEnumerator ResetCoroutine()
    {
        // Vector3 != uses Unity's approximate equality, so the loop ends once the local position
        // is within a tiny distance of zero.
        while (tr.localPosition != Vector3.zero)
        {
            yield return null;
            tr.localPosition = Vector3.MoveTowards(tr.localPosition, Vector3.zero, shiftSpeed * Time.deltaTime);
        }
    }
}
