/*
 * Drives the in-level HUD and end-of-level screens: coin counters, strike icons, sublevel and fill
 * indicators, and the win, lose and revive panels. Win and Lose freeze Time.timeScale at 0, so the
 * timed sequences here run on unscaled time, and ResetGUI restores it to 1 for the next attempt.
 * Win waits for the Shop's ball-reveal panel to close before playing the loading icons and handing
 * off to LevelsManager. Lose offers one revive per level through the static offerRevive flag,
 * counting down before falling back to the lose panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UiController : MonoBehaviour
{
    private static UiController instance;

    [SerializeField] private GameObject[] fillImages;
    [SerializeField] private GameObject winPanel;
    [SerializeField] private GameObject disableOnWinStuff;
    [SerializeField] private GameObject losePanel;
    [SerializeField] private GameObject reviveOfferPanel;
    [SerializeField] private Text reviveTimeText;
    [SerializeField] private Text[] levelProgressTexts;
    [SerializeField] private Text[] coinsCounters;
    [SerializeField] private Transform templateStrikeItem;
    [SerializeField] private GameObject additionalStrikeImage;
    [SerializeField] private Text[] currentLevelTexts;
    [SerializeField] private Text[] nextLevelTexts;
    [SerializeField] private GameObject[] sublevelIcons;
    [SerializeField] private GameObject[] sublevelIconsRevive;

    [SerializeField] private GameObject[] winLoadingIcons;
    [SerializeField] private ParticleSystem[] winLoadingParticles;

    [SerializeField] private float winPanelTime = 3.5f;
    [SerializeField] private float winItemScaleTime = 1.0f;
    [SerializeField] private float winItemsDelay = 0.5f;

    [SerializeField] private float reviveOfferTime = 5f;

    private Coroutine reviveTimerCoroutine;

    public Transform arrow;
    public Follow arrowClone;
    public Image forceFillImage;
    public AnimationCurve forceFillCurve;

    private Transform strikeItemsParent;
    private GameObject[] strikeImages;

    public static UiController Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<UiController>();

            return instance;
        }
    }

    private void Awake()
    {
        additionalStrikeImage.SetActive(false);
        // The template's parent is the row that clones are added to, and the row that SetMaxStikes
        // shows or hides.
        strikeItemsParent = templateStrikeItem.transform.parent;
        strikeItemsParent.gameObject.SetActive(false);
        offerRevive = true;
    }

    public void SetCoins(int coins)
    {
        for (int i = 0; i < coinsCounters.Length; i++)
        {
            coinsCounters[i].text = coins.ToString();
        }
    }

    public void SetMaxStikes(int count)
    {
        try
        {
            // -1 hides the strike row entirely; ResetGUI uses this.
            if (count == -1)
            {
                templateStrikeItem.parent.gameObject.SetActive(false);
                return;
            }

            templateStrikeItem.parent.gameObject.SetActive(true);

            // Index 0 is the template's own child and is reused, so only clones from index 1
            // onward are destroyed.
            if (strikeImages != null)
            {
                for (int i = 1; i < strikeImages.Length; i++)
                {
                    Destroy(strikeImages[i].transform.parent.gameObject);
                }
            }

            strikeImages = new GameObject[count];

            strikeImages[0] = templateStrikeItem.GetChild(0).gameObject;
            strikeImages[0].SetActive(true);

            for (int i = 1; i < count; i++)
            {
                // Each clone contributes its first child as its strike image.
                strikeImages[i] = Instantiate(templateStrikeItem.gameObject, strikeItemsParent).transform.GetChild(0)
                    .gameObject;
            }
        }
        catch (System.Exception ex)
        {
            // Any exception here, such as a count of 0 leaving no slot for the template image, is
            // reported through FirebaseController instead of propagating.
            FirebaseController.Instance.LogErrorShown(ex.Message);
        }
    }

    public void SetStikes(int count)
    {
        // Requires a prior SetMaxStikes call with a count. Example: with 3 slots, count 2 lights
        // images 0 and 1, while count 4 exceeds the slots and shows the extra image.
        additionalStrikeImage.SetActive(count > strikeImages.Length);

        for (int i = 0; i < strikeImages.Length; i++)
        {
            strikeImages[i].SetActive(i <= count - 1);
        }
    }

    public void SetSublevel(int sublevel)
    {
        for (int i = 0; i < sublevelIcons.Length; i++)
        {
            sublevelIcons[i].SetActive(i < sublevel);
            // sublevelIconsRevive must be at least as long as sublevelIcons.
            sublevelIconsRevive[i].SetActive(i < sublevel);
        }
    }

    public void SetFillImages(float fillAmount)
    {
        if (fillImages.Length > 0)
        {
            // Truncates: 0.5 with 8 images activates 4, and 0.99 activates 7.
            var count = (int)(fillAmount * fillImages.Length);
            for (int i = 0; i < fillImages.Length; i++)
            {
                fillImages[i].SetActive(i < count);
            }
        }
    }

    public void ResetGUI()
    {
        winPanel.SetActive(false);
        disableOnWinStuff.SetActive(true);
        losePanel.SetActive(false);
        SetCoins(Shop.Instance.PlayerCoinsCount + Shop.Instance.CoinsCount);
        SetSublevel(0);
        SetMaxStikes(-1);

        string str;
        // Stored level indices are 0-based and shown 1-based; a negative NextLevel shows '∞'.
        int levelIndex = PlayerPrefs.GetInt("CurrentLevel", 0) + 1;
        str = levelIndex.ToString();
        for (int i = 0; i < currentLevelTexts.Length; i++)
        {
            currentLevelTexts[i].text = str;
        }

        levelIndex = PlayerPrefs.GetInt("NextLevel", 1);
        str = levelIndex >= 0 ? (levelIndex + 1).ToString() : "∞";
        for (int i = 0; i < nextLevelTexts.Length; i++)
        {
            nextLevelTexts[i].text = str;
        }

        // Hides the shop panel and refreshes its views.
        Shop.Instance.Show(false);

        // Undoes the pause set by Win and Lose.
        Time.timeScale = 1;
    }

    /// <summary>
    /// Deferred win sequence, run once and then cleared by CloseOpenBallPanel.
    /// </summary>
    private System.Action onCloseBallPanel;

    public void Win(bool loadNextLevel = true)
    {
        Time.timeScale = 0.0f;
        // Winning rearms the revive offer for the next level.
        offerRevive = true;
        winPanel.SetActive(true);
        disableOnWinStuff.SetActive(false);

        // If a new ball is being revealed, the loading sequence waits until that panel is closed.
        if (Shop.Instance.openBallPanel.activeSelf)
        {
            onCloseBallPanel += () => { StartCoroutine(LoadNextLevelDelayed(winPanelTime, loadNextLevel)); };
        }
        else
        {
            StartCoroutine(LoadNextLevelDelayed(winPanelTime, loadNextLevel));
        }
    }

    /// <summary>
    /// Uses unscaled time because Win set timeScale to 0. Icons grow one at a time, each over
    /// winItemScaleTime followed by winItemsDelay, so 3 icons with 1.0 and 0.5 take about 4.5
    /// seconds. winLoadingParticles must be at least as long as winLoadingIcons.
    /// </summary>
    private IEnumerator LoadNextLevelDelayed(float delay, bool loadNextLevel)
    {
        for (int i = 0; i < winLoadingIcons.Length; i++)
        {
            winLoadingIcons[i].SetActive(false);
            winLoadingIcons[i].transform.localScale = Vector3.zero;
            winLoadingParticles[i].Stop();
        }

        for (int i = 0; i < winLoadingIcons.Length; i++)
        {
            var currentScaleTime = 0f;

            winLoadingIcons[i].SetActive(true);

            while (currentScaleTime < winItemScaleTime)
            {
                currentScaleTime += Time.unscaledDeltaTime;
                winLoadingIcons[i].transform.localScale =
                    Vector3.one * Mathf.Clamp(currentScaleTime / winItemScaleTime, 0, 1);

                yield return null;
            }

            winLoadingParticles[i].Play();
            yield return new WaitForSecondsRealtime(winItemsDelay);
        }

        if (loadNextLevel)
            LevelsManager.Instance.LoadNextLevel();
        else
            LevelsManager.Instance.Restart();
    }

    public void CloseOpenBallPanel(bool useNewSkin)
    {
        Shop.Instance.openBallPanel.SetActive(false);

        if (useNewSkin)
        {
            // Equips the revealed ball, then swaps the ball in play if a level is loaded.
            Shop.Instance.UseNewBall();

            if (LevelsManager.Instance != null)
                LevelsManager.Instance.ReplaceActiveBall();
        }

        if (onCloseBallPanel != null)
        {
            onCloseBallPanel();
            // Cleared after running, so a later close does not repeat the level load.
            onCloseBallPanel = null;
        }
    }


    /// <summary>
    /// Static, so it survives scene reloads; it allows one revive offer per level and is rearmed by
    /// Win and Awake.
    /// </summary>
    public static bool offerRevive = true;
    public void Lose()
    {
        Time.timeScale = 0.0f;
        // Refreshes the shop views without reselecting a ball.
        Shop.Instance.OnEnable(false);

        // 25 percent per completed sublevel, so sublevel 2 shows '50% COMPLETED'; at 0 the text is
        // fully transparent.
        var progress = 25 * LevelsManager.LoadedLevel.currentSubLevel;
        for (int i = 0; i < levelProgressTexts.Length; i++)
        {
            levelProgressTexts[i].color = new Color(1, 1, 1, progress == 0 ? 0 : 1);
            levelProgressTexts[i].text = progress.ToString() + "% COMPLETED";
        }

        losePanel.SetActive(!offerRevive);
        reviveOfferPanel.SetActive(offerRevive);

        // The first loss shows the revive offer and spends it; the next loss goes straight to the
        // lose panel.
        if (offerRevive)
        {
            offerRevive = false;
            if (reviveTimerCoroutine != null)
            {
                StopCoroutine(reviveTimerCoroutine);
            }

            reviveTimerCoroutine = StartCoroutine(ReviveOfferTimer());
        }
    }

    private IEnumerator ReviveOfferTimer()
    {
        var remainingTime = reviveOfferTime;
        while (remainingTime > 0)
        {
            remainingTime -= Time.unscaledDeltaTime;
            // Shows the remaining whole seconds rounded up: 4.3 shows 5, and 0.2 shows 1.
            reviveTimeText.text = ((int)remainingTime + 1).ToString();
            yield return null;
        }

        // The offer expired without a revive, so the regular lose panel takes over.
        reviveOfferPanel.SetActive(false);
        losePanel.SetActive(true);
        reviveTimerCoroutine = null;
    }

    public void OnReviveButton()
    {
        // Stopping the timer keeps it from opening the lose panel after the revive.
        if (reviveTimerCoroutine != null)
        {
            StopCoroutine(reviveTimerCoroutine);
            reviveTimerCoroutine = null;
        }

        reviveOfferPanel.SetActive(false);
        LevelsManager.Instance.Revive();
    }

    public void LoadScene(int i)
    {
        SceneManager.LoadScene(i);
    }
}
