/*
 * Holds one level's look and its ordered list of sublevels, and steps play through them.
 * currentSubLevel is shared state: every method reads it to pick the sublevel's ball, pocket,
 * camera anchor and objects. StartNextSublevel advances it, shows that sublevel's objects and
 * glides the camera to the new anchor. Once the camera arrives, a one-frame-delayed step places
 * the ball and restarts the ball and game controller.
 */
using UnityEngine;
public class Level : MonoBehaviour
{
    public BallSettingsSO ballSettings;
    public GameController gameController;
    public Opening opening;
    public Follow shadow;

    [Space]
    public Pocket.HoleColor holeColor;

    public Color ambientColor;
    public Color directionalLightColor;
    [Space]
    public Material skyMaterial;

    public GameObject staticStuffPrefab;
    [Space]
    public Vector3 directionalLightLocalRotation;
    public bool rotateColliderHelperToGround;

    /// <summary>
    /// Indexes subLevels. StartNextSublevel increments it without a bounds check, so callers rely
    /// on IsCurrentSublevelLast first.
    /// </summary>
    [ReadOnly] public int currentSubLevel;
    public SubLevel[] subLevels;
    public float ceerfulWordsXZOffset = 1;

    public void SetLightings()
    {
        RenderSettings.ambientLight = ambientColor;
        RenderSettings.skybox = skyMaterial;
    }

    public void StartNextSublevel(Transform mainCameraTransform)
    {
        // Incremented first, so every read below uses the new sublevel.
        currentSubLevel++;
        this.gameController.ball.gameObject.SetActive(true);
        this.gameController.ball.State = Ball.BallState.inactive;
        this.gameController.strikesCount = subLevels[currentSubLevel].strikesCount;
        SoundsManager.Instance.PlaySoundType(SoundType.nextSublevel);

        SetSublevelStuff();
        // Parented before the glide, so the camera follows the new anchor.
        mainCameraTransform.parent = subLevels[currentSubLevel].cameraPositon;
        LevelsManager.Instance.cameraController.MoveAndRotateTowards(subLevels[currentSubLevel].cameraPositon, delegate
        {
            // After arrival, ball placement is deferred one frame, and the camera is reparented
            // and snapped exactly onto the anchor.
            StartCoroutine(DelayedSetSublevel());
            SetCameraPosition(LevelsManager.Instance.cameraController.transform);
        });
    }

    System.Collections.IEnumerator DelayedSetSublevel()
    {
        // Waits one frame before moving the ball and calling the ManualStart methods.
        yield return null;

        SubLevel sublevel = subLevels[currentSubLevel];
        this.gameController.ball.transform.SetPositionAndRotation(sublevel.ballStartPosition.position, sublevel.ballStartPosition.rotation);
        this.gameController.ball.ManualStart();
        this.gameController.ManualStart();
    }

    public void SetSublevelStuff()
    {
        // Hides every sublevel's objects, skipping null arrays. The second loop does not check for
        // null, so the current sublevel's levelStuff must be set.
        for (int i = 0; i < subLevels.Length; i++)
        {
            if (subLevels[i].levelStuff != null)
            {
                for (int j = 0; j < subLevels[i].levelStuff.Length; j++)
                {
                    subLevels[i].levelStuff[j].SetActive(false);
                }
            }
        }

        for (int i = 0; i < subLevels[currentSubLevel].levelStuff.Length; i++)
        {
            subLevels[currentSubLevel].levelStuff[i].SetActive(true);
        }
    }

    public void SetPocket(Pocket pocket)
    {
        // Logged only for levels 0 to 2, with 1-based numbers; level 0, sublevel 1 logs
        // Level_1_2_Start.
        if (LevelsManager.Instance.currentLevel < 3)
            FirebaseController.Instance.LogCustomEvent("Level_" + (LevelsManager.Instance.currentLevel+1) + "_" + (currentSubLevel+1) + "_Start");

        pocket.transform.SetPositionAndRotation(subLevels[currentSubLevel].pocketPosition.position, subLevels[currentSubLevel].pocketPosition.rotation);
        pocket.PlaySetAnimation();
    }

    public void SetCameraPosition(Transform mainCameraTransform)
    {
        // While the opening is still inited, the camera goes to the opening's anchor; once acting
        // or ended, it goes to the current sublevel's anchor.
        this.SetPosRotParent(mainCameraTransform, (opening.State != Opening.OpeningState.inited) ? subLevels[currentSubLevel].cameraPositon : opening.cameraPosition);
    }

    void SetPosRotParent(Transform child, Transform parent)
    {
        child.parent = parent;
        child.SetPositionAndRotation(parent.position, parent.rotation);
    }

    public Transform GetBallStartTransform()
    {
        return subLevels[currentSubLevel].ballStartPosition;
    }

    public bool IsCurrentSublevelLast()
    {
        // True at the final index; with three sublevels, that is index 2.
        return currentSubLevel == subLevels.Length - 1;
    }

    [System.Serializable]
    public class SubLevel
    {
        [ColorBackground(ColorBackground.ColorType.Susla), Space] public int strikesCount = 5;

        [Space] public int coinsSpawnCount = 5;

        public Transform ballStartPosition, pocketPosition, cameraPositon;
        public Transform[] coinsSpawns;
        public GameObject[] levelStuff;
    }
}
