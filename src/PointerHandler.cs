/*
 * Tracks a single-touch drag that starts on this object and reports it through the public
 * callbacks. The nullable mouseInside holds the drag state: null means no drag, true means the
 * touch went down here and is still over the object, and false means it has left the object.
 * Unity's mouse callbacks move that state forward, while Update and OnMouseUp cancel the drag
 * whenever any touch lies in the screen border. The pointer animation and the images are shown
 * opposite to each other: the animation while idle, the images while the touch is outside.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PointerHandler : MonoBehaviour
{
    public GameObject pointerAnim;

    public GameObject tutor;

    public Image[] imagesToShow;

    [ReadOnly] public Vector3 onMousePosition;
    private Vector2 pointerStartPosition;
    private Vector2 poiterEndPosition;

    private Coroutine setActiveCoroutine;

    private bool? mouseInside = null;

    public bool blockingByGUI = true;

    /// <summary>
    /// Original image colours captured in Awake, so that ShowImages can restore them after hiding
    /// the images with zero alpha.
    /// </summary>
    private Color[] imagesColors;

    private Touch[] touches;
    private float screenWidth;
    private float screenHeight;
    public float deadScreenPart = 0.1f;

    public Action<Vector2, Vector2> onDragEnded;
    public Action<Vector2> onPointerExit;
    public Action<Vector2> onMouseDown;
    public Action<Vector2> onPoiterEnter;

    /// <summary>
    /// Ставит позицию pointer на позицию мыши
    /// </summary>
    public void SetOnMousePosition()
    {
        transform.position = Input.mousePosition;
        // The start position is read back from the transform, and OnMouseDown also takes it from
        // the transform, so a drag starts wherever this object was last placed.
        pointerStartPosition = transform.position;
    }

    private void Awake()
    {
        imagesColors = new Color[imagesToShow.Length];
        for (int i = 0; i < imagesToShow.Length; i++)
        {
            imagesColors[i] = imagesToShow[i].color;
        }
        screenHeight = Screen.height;
        screenWidth = Screen.width;
    }

    private void Update()
    {
        // Checked every frame of a drag so a touch reaching the edge cancels it even while it stays
        // over this object.
        if (mouseInside != null && IsPointerOnScreenEdge())
        {
            PointerOnEdge();
        }
    }



    /// <summary>
    /// A drag starts only if there is exactly one touch, no drag is already running, no UI element
    /// is under the pointer while blockingByGUI is set, and no touch is in the border; if any check
    /// fails, the state stays untouched.
    /// </summary>
    public void OnMouseDown()
    {
        if (Input.touchCount != 1) return;
        if (mouseInside != null) return;
        try
        {
            if (blockingByGUI && EventSystem.current.IsPointerOverGameObject()) return;
            if (!gameObject.activeInHierarchy) return;
            if (IsPointerOnScreenEdge()) return;

            pointerStartPosition = transform.position;
            mouseInside = true;
            onMouseDown?.Invoke(pointerStartPosition);
            SetAnimActive(false);

        }
        catch (Exception e)
        {
            FirebaseController.Instance.LogErrorShown(e.Message);
        }
    }
    public void OnMouseExit()
    {
        if (Input.touchCount != 1) return;
        if (Input.GetTouch(0).phase != TouchPhase.Moved) return;
        if (mouseInside != true) return;

        try
        {
            // Going from true to false marks the drag as outside the object: the animation is
            // switched off and the images come back in their saved colours.
            mouseInside = false;
            onPointerExit?.Invoke(pointerStartPosition);
            SetAnimActive(false);
            ShowImages(true);
        }
        catch (Exception e)
        {
            FirebaseController.Instance.LogErrorShown(e.Message);
        }
    }

    public void OnMouseEnter()
    {
        if (Input.touchCount != 1) return;
        if (Input.GetTouch(0).phase != TouchPhase.Moved) return;
        if (mouseInside != false) return;

        try
        {
            // Coming back onto the object during a drag sets the state back to true and reverses
            // the visuals, hiding the images and re-arming the animation.
            mouseInside = true;
            onPoiterEnter?.Invoke(pointerStartPosition);
            SetAnimActive(true);
            ShowImages(false);

        }
        catch (Exception e)
        {
            FirebaseController.Instance.LogErrorShown(e.Message);
        }
    }

    /// <summary>
    /// Cancels the drag without calling onDragEnded: the visuals return to the idle look and the
    /// state resets to null.
    /// </summary>
    private void PointerOnEdge()
    {
        onPoiterEnter?.Invoke(pointerStartPosition);
        SetAnimActive(true);
        ShowImages(false);

        mouseInside = null;
    }

    private void OnEnable()
    {
        mouseInside = null;
        SetAnimActive(true);
        ShowImages(false);
    }

    private void OnDisable()
    {
        mouseInside = null;
    }

    /// <summary>
    /// A release in the border cancels the drag. A release outside the object ends it and reports
    /// both positions. A release still over the object only restores the idle look. For example,
    /// press at (500, 800), drag off the object and release at (500, 1200): onDragEnded receives
    /// those two points.
    /// </summary>
    public void OnMouseUp()
    {
        try
        {
            if (IsPointerOnScreenEdge())
            {
                PointerOnEdge();
                return;
            }

            if (mouseInside == false)
            {
                poiterEndPosition = Input.mousePosition;
                onDragEnded?.Invoke(pointerStartPosition, poiterEndPosition);
            }
            else if (mouseInside == true)
            {
                SetAnimActive(true);
                ShowImages(false);
            }

            mouseInside = null;
        }
        catch (Exception e)
        {
            FirebaseController.Instance.LogErrorShown(e.Message);

        }
    }

    /// <summary>
    /// Returns true when any current touch lies in the border, not only the first one; with no
    /// touches it returns false.
    /// </summary>
    public bool IsPointerOnScreenEdge()
    {
        touches = Input.touches;
        for (int i = 0; i < touches.Length; i++)
        {
            if (IsPositionOnScreenEdge(touches[i].position))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Both margins are screenWidth times deadScreenPart. On a 1080x1920 screen with 0.1 the margin
    /// is 108, so x below 108 or above 972, and y below 108 or above 1812, count as edge.
    /// </summary>
    private bool IsPositionOnScreenEdge(Vector3 pointerPosition)
    {
        if (pointerPosition.x < screenWidth * deadScreenPart
            || pointerPosition.x > screenWidth * (1 - deadScreenPart))
            return true;

        if (pointerPosition.y < screenWidth * deadScreenPart
            || pointerPosition.y > screenHeight - screenWidth * deadScreenPart)
            return true;

        return false;
    }

    public void ShowImages(bool show)
    {
        if (imagesColors is not null)
        {
            Color zeroAlpha = new Color(0, 0, 0, 0);

            for (int i = 0; i < imagesToShow.Length; i++)
            {
                imagesToShow[i].color = show ? imagesColors[i] : zeroAlpha;
            }
        }
    }

    /// <summary>
    /// Any pending delayed activation is stopped first, so the latest call wins. Switching off
    /// happens at once. Switching on runs through a coroutine that waits delay frames, and it falls
    /// back to switching off when this object is inactive, because a coroutine can't be started on
    /// an inactive object.
    /// </summary>
    private void SetAnimActive(bool active, int delay = 1)
    {
        if (setActiveCoroutine is not null)
        {
            StopCoroutine(setActiveCoroutine);
        }

        if (active && gameObject.activeInHierarchy)
        {
            setActiveCoroutine = StartCoroutine(DelayedSetActiveAnim(true, delay));
        }
        else
        {
            pointerAnim.SetActive(false);
        }
    }

    private IEnumerator DelayedSetActiveAnim(bool active, int delay = 1)
    {
        while (delay > 0)
        {
            yield return null;
            delay--;
        }
        if (active)
        {
            // Ball.ActiveBall must be set by the time the animation turns on, since its transform
            // is assigned to the Follow component here.
            pointerAnim.GetComponent<Follow>().Target = Ball.ActiveBall.transform;
        }

        pointerAnim.SetActive(active && gameObject.activeInHierarchy);

        setActiveCoroutine = null;
    }


}
