/*
 * Each frame this object follows a target in one of three ways. It copies the target's world
 * position, sits at the target's screen point on an overlay canvas, or copies a RectTransform's
 * anchors, anchored position and optionally its rotation on another canvas. Separately it can face
 * lookTarget. When rotateToGround is set it skips that, and an outside call to RotateToGround
 * turns it toward the ground normal instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class Follow : MonoBehaviour
{
    public bool canvasPosition;
    [SerializeField] Transform target;
	public bool rotateToGround;
	public LayerMask groundMask;
	[ConditionalHide("rotateToGround", false, true)]
	public Transform lookTarget;
	[ReadOnly]
	public Vector3 downVector;
	[ConditionalHide("canvasPosition")]
    public bool screenSpaceOverlay = true;
    [ConditionalHide("canvasPosition")]
    public bool rotate = true;
    Transform tr;
    Camera mainCamera;
    RaycastHit hit
    ;
    RectTransform rectTransform;
    RectTransform targetRect;
    Vector2 scale;

    public Transform Target
    {
        get
        {
            return target;
        }
        // Setting the target recomputes targetRect so anchor copying follows the new target.
        // Before Awake has cached rectTransform the call does nothing, and Awake repeats it.
        set
        {
            target = value;
            GetTargetRect();
        }
    }

    #region Staff

    void Awake()
    {
        mainCamera = Camera.main;
        tr = transform;
        if (canvasPosition)
        {
            if (!screenSpaceOverlay)
            {
                var canvasRect = (RectTransform)GetComponentInParent<Canvas>().transform;
                rectTransform = tr as RectTransform;
                scale = new Vector2((canvasRect.rect.width / Screen.width), (canvasRect.rect.height / Screen.height));
                GetTargetRect();
            }
        }
    }

    void GetTargetRect()
    {
        if (target != null && rectTransform != null)
        {
            // A target that is not a RectTransform leaves targetRect null. The non-overlay canvas
            // branch of Update then never moves this object.
            targetRect = target as RectTransform;
            if (targetRect != null)
            {
                rectTransform.anchorMax = targetRect.anchorMax;
                rectTransform.anchorMin = targetRect.anchorMin;
            }
        }
    }
	
	public void RotateToGround()
	{
		if(rotateToGround)
        {
        	// Only ground layers within 100 units along downVector count. With no hit the rotation
        	// is left as it is.
        	if(Physics.Raycast(tr.position, downVector, out hit, 100f, groundMask))
        	{
            	if(tr.up != hit.normal)
                {
                    tr.rotation = Quaternion.LookRotation(hit.normal);
                }
        	}
        }
	}

    void Update()
    {
        if (target != null)
        {
            if (canvasPosition)
            {
                // With an overlay canvas, screen pixel coordinates serve directly as the object's
                // position.
                if (screenSpaceOverlay)
                    tr.position = mainCamera.WorldToScreenPoint(target.position).XY();
                else if (rectTransform != null && targetRect != null)
                {
                    rectTransform.anchoredPosition = targetRect.anchoredPosition;
                    if(rotate)
                        rectTransform.localRotation = targetRect.localRotation;
                }

            }
            else
                tr.position = target.position;
        }

		// Facing lookTarget is skipped while rotateToGround is set, so the ground alignment is not
		// overwritten every frame.
		if(!rotateToGround)
        {
			if(lookTarget != null)
            {
				tr.LookAt(lookTarget);
			}
		}

    }
    #endregion
}
