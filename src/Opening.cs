/*
 * Base for an opening sequence that holds a state, starting as notInited, and a camera anchor.
 * Subclasses override the Init, Act and ResetState hooks, which do nothing here.
 */
using UnityEngine;
using UnityEngine.Events;

public class Opening : MonoBehaviour {

    public enum OpeningState { acting, ended, inited, notInited }

    [SerializeField] [ReadOnly]
    protected OpeningState state = OpeningState.notInited;
    public OpeningState State { get { return state; } }

    public Transform cameraPosition;

    protected virtual void Awake()
    {
        state = OpeningState.notInited;
    }

    public void SetCameraPosition(Transform cameraTransform)
    {
        // Copies the anchor's world position and rotation onto the given camera.
        cameraTransform.SetPositionAndRotation(cameraPosition.position, cameraPosition.rotation);
    }
    public virtual void Init(System.Action onDoneCallback)
    {}
    public virtual void Act(System.Action onDoneCallback)
    {}
    public virtual void ResetState(System.Action onDoneCallback)
    {}
}
