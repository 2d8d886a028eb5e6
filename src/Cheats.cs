/*
 * Debug panel: at Awake a remote config flag decides whether the cheat buttons are shown or every
 * object in allCheatObjects is destroyed. Messages are prepended to an optional on-screen text.
 * Two actions either wipe saved progress and reload scene 1, or store a chosen level as current
 * and load scene 2.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.RemoteConfig;


public class Cheats : MonoBehaviour
{
    public Text logText;

    #region init
    public GameObject[] enabelCheatsButtons;
    public GameObject[] allCheatObjects;

    /// <summary>
    /// Found with FindObjectOfType on first access and cached after that. It stays null, and is
    /// searched again on each access, while no Cheats exists in the scene.
    /// </summary>
    private static Cheats instance;
    public static Cheats Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<Cheats>();
            }
            return instance;
        }
    }

    public void Awake()
    {
        if (FirebaseController.RemoteConfig.GetBool("cheatsAllBuilds"))
        {
            EnableButtons(true);
        }
        else
        {
            // Objects are destroyed, not hidden, so any reference to them points at a destroyed
            // object afterwards.
            for (int i = 0; i < allCheatObjects.Length; i++)
            {
                Destroy(allCheatObjects[i]);
            }
        }
    }

    private void EnableButtons(bool enable)
    {
        for (int i =0; i<enabelCheatsButtons.Length;i++)
        {
            enabelCheatsButtons[i].SetActive(enable);
        }
    }
    #endregion

    public void Log(string str, Object debugLogObj = null, string htmlColor = "white")
    {
        if (logText != null)
        {
            // The newest message goes on top, separated by a blank line. The text keeps growing
            // until ClearLog empties it.
            logText.text = str + "\n\n" + logText.text;
        }

    }

    public void ClearLog()
    {
        if (logText != null)
        {
            logText.text = string.Empty;
        }
    }

    #region Other

    public void DeleteSaves()
    {
        // The steps run in order: clear PlayerPrefs, reset the shop, drop the preloaded level
        // object, reset records and destroy their object, then load scene index 1.
        PlayerPrefs.DeleteAll();
        Shop.Instance.ResetShopData();
        if (LoadingManager.preloadedLevelStuff != null)
        {
            Destroy(LoadingManager.preloadedLevelStuff);
        }
        RecordsCounter.Reset();
        Destroy(RecordsCounter.Instance.gameObject);
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
    }

    public void LoadLevelAndSetProgress(int level)
    {
        LevelsManager.Instance.currentLevel = level;
        // NextLevel is -1 when level is the last index. With 5 levels, level 3 stores 4 and level
        // 4 stores -1.
        PlayerPrefs.SetInt("NextLevel", (level < LevelsManager.Instance.levels.Length - 1) ? level + 1 : -1);
        PlayerPrefs.SetInt("CurrentLevel", (level));
        LevelsManager.Instance.StopAllCoroutines();
        Destroy(LoadingManager.preloadedLevelStuff);
        UiController.Instance.LoadScene(2);
    }
	#endregion
}
