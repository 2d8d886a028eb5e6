/*
 * Shows a looping drag-hint hand on the first play only. The hand moves from the active ball along
 * moveDirection and blinks between passes, until the first finished drag on pointerHandler records
 * TutorComplete and removes the object.
 */
using UnityEngine;
using System.Collections;

public class Tutorial : MonoBehaviour
{
    public PointerHandler pointerHandler;
    public Transform handImage;

    public float moveDistanceByScreenWidth;

    public float moveTime;
    public float blinkTime;

    public Vector3 moveDirection;

    private bool uiPointer;
    private float moveDistance;
    private float currDistance;
    private float moveSpeed;

    private Camera mainCamera;

    public void OnEnable()
    {
        if (PlayerPrefs.GetInt("TutorComplete", 0) == 0)
        {
            uiPointer = false;

            mainCamera = LevelsManager.Instance.cameraController.GetComponent<Camera>();
            // Distance scales with screen width. For example, 1080 px × 0.3 gives 324 px, and with
            // moveTime 0.8 the hand moves 405 px per second.
            moveDistance = Screen.width * moveDistanceByScreenWidth;
            moveSpeed = moveDistance / moveTime;

            pointerHandler.onDragEnded += OnDragEnded;
            StartCoroutine(AnimateHand());
        }
        else
        {
            // The tutorial is already complete, so the object is removed without subscribing; the
            // unsubscribe in OnDestroy then has no effect.
            Destroy(this.gameObject);
        }
    }

    private IEnumerator AnimateHand()
    {
        // Ball.ActiveBall is read after this one-second wait and must exist by then.
        yield return new WaitForSeconds(1f);
        transform.position = (Vector2)mainCamera.WorldToScreenPoint(Ball.ActiveBall.transform.position);
        handImage.gameObject.SetActive(true);

        while (true)
        {
            // After a full pass, the hand hides for blinkTime, then restarts from the pointer
            // handler or from the ball's current screen position.
            if (Mathf.Abs(currDistance) >= moveDistance)
            {
                handImage.gameObject.SetActive(false);
                yield return new WaitForSeconds(blinkTime);
                handImage.gameObject.SetActive(true);
                currDistance = 0;

                if (uiPointer)
                {
                    handImage.position = pointerHandler.transform.position;
                }
                else if (Ball.ActiveBall != null)
                {
                    handImage.position = mainCamera.WorldToScreenPoint(Ball.ActiveBall.transform.position);
                }
            }

            var delta = moveDirection * moveSpeed * Time.deltaTime;
            // Progress is tracked by distance, so frame rate changes the step size but not the
            // pass length.
            currDistance += delta.magnitude;
            handImage.position += delta;
            yield return null;
        }
    }

    public void OnDragEnded(Vector2 start, Vector2 end)
    {
        // Any finished drag counts, whatever its start and end points.
        PlayerPrefs.SetInt("TutorComplete", 1);
        FirebaseController.Instance.LogTutorialComplete(0);
        StopAllCoroutines();
        Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        pointerHandler.onDragEnded -= OnDragEnded;
    }
}
