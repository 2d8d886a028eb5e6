using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Level scene: loads the saved level with its ball, plays its opening, moves through the
/// sublevels and handles win, lose, revive, restart and the next level.
/// </summary>
public class LevelsManager : MonoBehaviour
{
    private static LevelsManager instance;
    public static LevelsManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<LevelsManager>();
            return instance;
        }
    }

    /// <summary>
    /// Null while no level is loaded, also outside the level scene.
    /// </summary>
    public static Level LoadedLevel
    {
        get
        {
            if (Instance == null)
                return null;
            return Instance.loadedLevel;
        }
    }

    public Level[] levels;
    [ReadOnly] public int currentLevel;
    [ReadOnly] public Level loadedLevel;

    public CameraController cameraController;
    public Follow colliderHelper;
    public Camera helpingCamera;
    public ParticleSystem splash;

    [Space]
    public Camera mainCamera;
    public Light directionalLight;
    public PointerHandler pointerHandler;
    public Pocket pocket;
    public Coin coinPrefab;

    Coin[] coins;

    /// <summary>
    /// Start, not Awake: the ball prefab comes from Shop and the HUD from UiController, which read
    /// their state in their own Awake.
    /// </summary>
    void Start()
    {
        currentLevel = PlayerPrefs.GetInt("CurrentLevel", 0);
        loadedLevel = Instantiate(levels[currentLevel]);

        loadedLevel.SetLightings();
        directionalLight.color = loadedLevel.directionalLightColor;
        directionalLight.transform.localRotation = Quaternion.Euler(loadedLevel.directionalLightLocalRotation);

        // LoadingManager may have placed these props already; they are kept across scene loads.
        if (LoadingManager.preloadedLevelStuff == null && loadedLevel.staticStuffPrefab != null)
        {
            LoadingManager.preloadedLevelStuff = Instantiate(loadedLevel.staticStuffPrefab);
            DontDestroyOnLoad(LoadingManager.preloadedLevelStuff);
        }

        UiController.Instance.ResetGUI();
        FirebaseController.Instance.LogLevelStart(currentLevel + 1);

        GameController gameController = loadedLevel.gameController;
        Ball ball = Instantiate(Shop.Instance.GetSelectedBallPrefab());
        ball.settings = loadedLevel.ballSettings;
        gameController.ball = ball;
        gameController.pointerHandler = pointerHandler;

        ball.ManualAwake();
        gameController.ManualAwake();
        cameraController.ManualStart();

        colliderHelper.Target = ball.transform;
        colliderHelper.rotateToGround = loadedLevel.rotateColliderHelperToGround;
        loadedLevel.shadow.Target = ball.transform;
        pocket.UpdateModel(loadedLevel.holeColor, loadedLevel.ceerfulWordsXZOffset);

        // Inactive turns aiming off (GameController listens); the ball stays hidden during the
        // opening.
        ball.State = Ball.BallState.inactive;
        ball.gameObject.SetActive(false);

        // Act is called after Init returns: several Init methods set their state after calling
        // back. While the opening is inited the camera goes to the opening's anchor.
        loadedLevel.opening.Init(delegate
        {
            loadedLevel.SetCameraPosition(mainCamera.transform);
        });
        loadedLevel.opening.Act(delegate
        {
            StartCoroutine(StartFirstSublevel());
        });
    }

    IEnumerator StartFirstSublevel()
    {
        GameController gameController = loadedLevel.gameController;
        Ball ball = gameController.ball;

        gameController.strikesCount = loadedLevel.subLevels[loadedLevel.currentSubLevel].strikesCount;
        loadedLevel.SetSublevelStuff();
        loadedLevel.SetCameraPosition(mainCamera.transform);
        loadedLevel.SetPocket(pocket);

        Transform start = loadedLevel.GetBallStartTransform();
        ball.transform.SetPositionAndRotation(start.position, start.rotation);
        ball.gameObject.SetActive(true);

        // As in Level.DelayedSetSublevel: the ball is started a frame after it is shown, once its
        // Update has handled the inactive state (which hides the shadow that ManualStart shows).
        yield return null;

        ball.ManualStart();
        gameController.ManualStart();

        UiController.Instance.SetSublevel(loadedLevel.currentSubLevel + 1);
        PlaceCoins();
    }

    void PlaceCoins()
    {
        Level.SubLevel sublevel = loadedLevel.subLevels[loadedLevel.currentSubLevel];
        Transform[] spawns = sublevel.coinsSpawns.RandomArray(sublevel.coinsSpawnCount);

        coins = new Coin[spawns.Length];
        for (int i = 0; i < spawns.Length; i++)
        {
            coins[i] = Instantiate(coinPrefab, spawns[i]);
        }
    }

    void RemoveCoins()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            Destroy(coins[i].gameObject);
        }
    }

    /// <summary>
    /// Called by the pocket once the ball has fallen in.
    /// </summary>
    public void OnBallInPocket()
    {
        RecordsCounter.OnBallInPocket();
        RemoveCoins();

        if (!loadedLevel.IsCurrentSublevelLast())
        {
            // Advances currentSubLevel, moves the camera and starts the ball once it arrives.
            loadedLevel.StartNextSublevel(mainCamera.transform);
            pocket.ResetAnimation();
            loadedLevel.SetPocket(pocket);
            UiController.Instance.SetSublevel(loadedLevel.currentSubLevel + 1);
            PlaceCoins();
        }
        else
        {
            RecordsCounter.OnGamePlayed(true);
            Shop.Instance.SaveEarnedCoins();
            FirebaseController.Instance.LogLevelComplete(currentLevel + 1);
            UiController.Instance.Win();
        }
    }

    /// <summary>
    /// Attempts are counted per 1-based level, as GameController counts deaths.
    /// </summary>
    public void Lose()
    {
        int level = currentLevel + 1;
        int loseCount = PlayerPrefs.GetInt("LoseCount_" + level.ToString(), 0);
        loseCount++;
        PlayerPrefs.SetInt("LoseCount_" + level.ToString(), loseCount);

        FirebaseController.Instance.LogLevelFailed(level, loseCount);
        RecordsCounter.OnGamePlayed(false);
        UiController.Instance.Lose();
    }

    public void Revive()
    {
        Time.timeScale = 1;
        StartCoroutine(ReviveCoroutine());
    }

    /// <summary>
    /// Places and restarts the ball as GameController.ResetBallCoroutine does; GameController's
    /// ManualStart gives back the sublevel's full strikes.
    /// </summary>
    IEnumerator ReviveCoroutine()
    {
        GameController gameController = loadedLevel.gameController;
        Ball ball = gameController.ball;

        ball.State = Ball.BallState.inactive;
        yield return null;
        ball.transform.position = ball.transform.position + Vector3.up * 1000;
        yield return null;
        Transform start = loadedLevel.GetBallStartTransform();
        ball.transform.SetPositionAndRotation(start.position, start.rotation);
        ball.ManualStart();
        gameController.ManualStart();
    }

    public void Restart()
    {
        SceneManager.LoadScene(2);
    }

    /// <summary>
    /// NextLevel -1 (past the last level, shown as ∞) stays -1, and each next level is picked at
    /// random.
    /// </summary>
    public void LoadNextLevel()
    {
        int nextLevel = PlayerPrefs.GetInt("NextLevel", 1);
        if (nextLevel >= 0)
        {
            PlayerPrefs.SetInt("CurrentLevel", nextLevel);
            PlayerPrefs.SetInt("NextLevel", (nextLevel < levels.Length - 1) ? nextLevel + 1 : -1);
        }
        else
        {
            PlayerPrefs.SetInt("CurrentLevel", Random.Range(0, levels.Length));
        }

        // The next level places its own props at its start.
        if (LoadingManager.preloadedLevelStuff != null)
        {
            Destroy(LoadingManager.preloadedLevelStuff);
            LoadingManager.preloadedLevelStuff = null;
        }

        SceneManager.LoadScene(2);
    }

    /// <summary>
    /// Swaps the ball in play for the newly equipped one at the same place. GameController's
    /// ManualStart is not called: it would give back the sublevel's full strikes.
    /// </summary>
    public void ReplaceActiveBall()
    {
        GameController gameController = loadedLevel.gameController;
        Ball oldBall = gameController.ball;

        Ball ball = Instantiate(Shop.Instance.GetSelectedBallPrefab());
        ball.transform.SetPositionAndRotation(oldBall.transform.position, oldBall.transform.rotation);
        ball.settings = loadedLevel.ballSettings;

        gameController.Unsubscibe();
        // Hidden at once, since Destroy only takes effect at the end of the frame.
        oldBall.gameObject.SetActive(false);
        Destroy(oldBall.gameObject);

        gameController.ball = ball;
        ball.ManualAwake();
        gameController.ManualAwake();

        colliderHelper.Target = ball.transform;
        loadedLevel.shadow.Target = ball.transform;
        pointerHandler.GetComponent<Follow>().Target = ball.transform;

        // Aiming comes back when the new ball comes to rest after its start animation.
        pointerHandler.gameObject.SetActive(false);
        ball.ManualStart();
    }
}
