/*
 * Fills the main menu's level and coin labels from saved data and the shop, and loads scene 2 when
 * the game starts; a lazily found static Instance gives other code access, and SetCoins can
 * refresh all coin labels later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    public Text currentLevelText;
    public Text nextLevelText;

    public Text[] coinsCounters;

    private static MainMenuManager instance;

    public static MainMenuManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Found once on first access and cached; stays null if no MainMenuManager is in
                // the scene.
                instance = FindObjectOfType<MainMenuManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        FirebaseController.Instance.LogCustomEvent("PreloaderComplete");

    }

    void Start()
    {
        currentLevelText.text = (PlayerPrefs.GetInt("CurrentLevel", 0) + 1).ToString();

        int nextLevel = PlayerPrefs.GetInt("NextLevel", 1);
        // A negative NextLevel shows "∞"; otherwise the zero-based index is shown one-based, so
        // the default 1 displays "2".
        nextLevelText.text = nextLevel >= 0 ? (nextLevel + 1).ToString() : "∞";

        SetCoins(Shop.Instance.PlayerCoinsCount);
    }

    public void SetCoins(int coins)
    {
        for (int i = 0; i < coinsCounters.Length; i++)
        {
            coinsCounters[i].text = coins.ToString();
        }
    }

    public void StartGame()
    {
        SceneManager.LoadScene(2);
    }

}
