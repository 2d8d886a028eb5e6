/*
 * Reacts to a Ball entering its trigger by making the ball inactive and floating a random cheerful
 * word beside the pocket, turned toward the camera. After one frame the ball is placed relative to
 * the pocket, and its fall animation and sound start. After a further fallInDelay seconds the
 * levels manager is told the ball was pocketed. UpdateModel chooses the visible hole model and
 * sets the radius used to place the word.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Pocket : MonoBehaviour
{
    public CheerfulWordsSO cheerfulWords;
    public Animator animator;
    public float fallInDelay = 2f;

    public enum HoleColor { black, yellow }

    [System.Serializable]
    public class Hole
    {
        public GameObject holeModel;
        public HoleColor color;
    }

    public Hole[] holes;

    [ReadOnly]
    public float xzDistance;
    Transform cameraTransform;
    public Canvas wordsCanvas;
    public Text wordsText;
    float originCanvasY;
    public Vector3 wordsMoveOffset;
    Coroutine wordsCoroutine;

    void Awake()
    {
        cameraTransform = LevelsManager.Instance.cameraController.transform;
        originCanvasY = wordsCanvas.transform.localPosition.y;
        wordsCanvas.gameObject.SetActive(false);
    }

    public void UpdateModel(HoleColor holeColor, float _xzDist)
    {
        xzDistance = _xzDist;
        for (int i = 0; i < holes.Length; i++)
            holes[i].holeModel.SetActive(holes[i].color == holeColor);
    }

    void OnTriggerEnter(Collider other)
    {
        Ball ball = other.GetComponent<Ball>();
        if (ball != null)
        {
            ball.State = Ball.BallState.inactive;
            // A new word replaces one still floating, while each ball gets its own fall coroutine.
            if (wordsCoroutine != null)
                StopCoroutine(wordsCoroutine);
            wordsCoroutine = StartCoroutine(ShowCheerfulWord());
            StartCoroutine(DelayedTrigger(ball));
        }
    }

    IEnumerator ShowCheerfulWord()
    {
        Transform wordsTr = wordsCanvas.transform;
        // The camera's position in pocket space gives a direction, and MoveTowards from zero caps
        // its length at xzDistance. A camera at local (0,0,10) with xzDistance 1 yields (0,0,1).
        Vector3 xzOffset = Vector3.MoveTowards(Vector3.zero, transform.InverseTransformPoint(cameraTransform.position), xzDistance).XZ();
        Vector3 targetPos = xzOffset + Vector3.up * originCanvasY + wordsMoveOffset;
        // Chosen so the rise by wordsMoveOffset takes exactly fallInDelay seconds, matching the
        // fall.
        float moveSpeed = wordsMoveOffset.magnitude / fallInDelay;

        wordsText.text = cheerfulWords.words.RandomItem();
        wordsTr.localPosition = xzOffset + Vector3.up * originCanvasY;
        wordsCanvas.gameObject.SetActive(true);

        while(wordsTr.localPosition != targetPos)
        {
            wordsTr.localPosition = Vector3.MoveTowards(wordsTr.localPosition, targetPos, moveSpeed * Time.deltaTime);
            // Looking at a point along the camera's forward keeps the canvas parallel to the view
            // rather than aimed at the camera.
            wordsTr.LookAt(wordsTr.position + cameraTransform.rotation * Vector3.forward, cameraTransform.rotation * Vector3.up);
            yield return null;
        }

        wordsCanvas.gameObject.SetActive(false);
        wordsCoroutine = null;
    }

    IEnumerator DelayedTrigger(Ball ball)
    {
        yield return null;
        ball.transform.rotation = Quaternion.LookRotation(transform.position.XZ() - ball.transform.position.XZ(), transform.up);
        // The ball is briefly parented to the pocket so its local position can be rewritten in
        // pocket space, then given back its own parent.
        Transform tempParent = ball.transform.parent;
        ball.transform.parent = transform;
        ball.transform.localPosition = ball.transform.localPosition.XZ();
        ball.transform.parent = tempParent;
        ball.animator.SetBool("Fall", true);
        SoundsManager.Instance.PlaySoundType(SoundType.ballInPocket, 0f);
        yield return new WaitForSeconds(fallInDelay);
        LevelsManager.Instance.OnBallInPocket();
    }

    public void PlaySetAnimation()
    {
        animator.Play("Grow");
    }

    public void ResetAnimation()
    {
        animator.Play("Underground Idle");
    }

}
