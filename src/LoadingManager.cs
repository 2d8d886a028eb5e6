/*
 * Runs the loading screen between consent and the first game scene. Awake hides the logo and waits
 * for the consent window's OnConfirm to call Load. Load registers remote config defaults taken
 * from the level prefab data, hooks the fetch-completed callback, starts WaitForFetch and
 * pre-instantiates the current level's static prefab. WaitForFetch waits for the fetch (at most 30
 * seconds) and for at least 3 seconds overall, then copies the config values back into the level
 * data and loads scene 1. The fetched flag links the callback to the coroutine, and the static
 * preloadedLevelStuff carries the spawned prefab across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using Firebase.RemoteConfig;
using Firebase.Analytics;
using Firebase;

public class LoadingManager : MonoBehaviour
{
    [SerializeField]
    public LevelsManager levelsManagerPrefab;
    public GameObject logoImage;

    /// <summary>
    /// Static and kept with DontDestroyOnLoad, so it outlives this scene; a non-null value stops
    /// Load from instantiating the prefab again.
    /// </summary>
    public static GameObject preloadedLevelStuff;

    /// <summary>
    /// Cleared at the start of Load, set by the fetch callback and polled by WaitForFetch.
    /// </summary>
    private bool fetched;

    void Awake()
    {
        logoImage.SetActive(false);

        // Nothing loads until the consent window confirms; OnDestroy removes this handler.
        GdprWindowController.Instance.OnConfirm += Load;
    }

    private void Load()
    {
        try
        {
            logoImage.SetActive(true);

            UiController.offerRevive = true;

            // The defaults use the same keys that SetGameParams later reads, filled from the
            // prefab's current values.
            SetDefaultParamsDict();

            fetched = false;
            // On fetch completion, mark it done and activate the fetched values so the GetFloat
            // and GetInt reads in SetGameParams see them.
            FirebaseController.RemoteConfig.OnFetched += () =>
            {
                fetched = true;
                FirebaseController.RemoteConfig.ActivateFetched();
            };
            StartCoroutine(WaitForFetch());

            Application.targetFrameRate = 60;

            if (preloadedLevelStuff == null)
            {
                // Нам нужен префаб для этого уровня, но мы его ещё не подгружали
                preloadedLevelStuff = levelsManagerPrefab.levels[PlayerPrefs.GetInt("CurrentLevel", 0)].staticStuffPrefab;

                // A level with no static prefab leaves preloadedLevelStuff null and nothing is
                // spawned.
                if (preloadedLevelStuff != null)
                {
                    preloadedLevelStuff = Instantiate(preloadedLevelStuff);
                    // Keeps the spawned instance alive through the LoadScene calls that follow.
                    DontDestroyOnLoad(preloadedLevelStuff);
                }
            }
        }
        catch (System.Exception ex)
        {
            FirebaseController.Instance.LogErrorShown(ex.Message);
        }
    }

    IEnumerator WaitForFetch()
    {
        // Unscaled time keeps the waits running even if Time.timeScale is zero.
        float startTime = Time.unscaledTime;
        while (!fetched)
        {
            // Gives up on the fetch after 30 seconds and continues with whatever values are
            // active.
            if (startTime + 30f <= Time.unscaledTime)
            {
                break;
            }
            yield return null;
        }

        // Enforces a 3 second minimum from the start of the wait: a fetch done at 1.2 s waits
        // about 1.8 s more, one done at 5 s skips this loop.
        float loadingTime = Time.unscaledTime - startTime;
        while (loadingTime < 3f)
        {
            loadingTime += Time.unscaledDeltaTime;
            yield return null;
        }

        try
        {
            // The level data is updated before the scene load so the loaded scene starts with the
            // config values.
            SetGameParams();
            SceneManager.LoadScene(1);
        }
        catch (System.Exception ex)
        {
            FirebaseController.Instance.LogErrorShown(ex.Message);
        }
    }


    /// <summary>
    /// Builds one default per key, for example "strikesCountLevel_2_sublevel_0" for level 2,
    /// sublevel 0. Dictionary.Add throws on a repeated key, so two levels sharing one of the moon
    /// names would throw into Load's catch.
    /// </summary>
    private void SetDefaultParamsDict()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        data.Add("cheatsAllBuilds", false);
        data.Add("cheatsDebugBuilds", true);

        data.Add("maxForceMultiplayer", 1.3);
        data.Add("minForceMultiplayer", 1);

        for (int i = 0; i < levelsManagerPrefab.levels.Length; i++)
        {
            data.Add("minStrikeForceLevel_" + i, levelsManagerPrefab.levels[i].gameController.settins.minForce);
            data.Add("maxStrikeForceLevel_" + i, levelsManagerPrefab.levels[i].gameController.settins.maxForce);

            for (int j = 0; j < levelsManagerPrefab.levels[i].subLevels.Length; j++)
            {
                data.Add("strikesCountLevel_" + i + "_sublevel_" + j, levelsManagerPrefab.levels[i].subLevels[j].strikesCount);
            }

            // Only levels with these three names get a gravity key; every other level's
            // customGravity is left alone here and in SetGameParams.
            if (levelsManagerPrefab.levels[i].name.Equals("Moon_1"))
            {
                data.Add("gravityMoon_1", levelsManagerPrefab.levels[i].ballSettings.customGravity);
            }
            else if (levelsManagerPrefab.levels[i].name.Equals("Moon_2"))
            {

                data.Add("gravityMoon_2", levelsManagerPrefab.levels[i].ballSettings.customGravity);
            }
            else if (levelsManagerPrefab.levels[i].name.Equals("Moon_3"))
            {
                data.Add("gravityMoon_3", levelsManagerPrefab.levels[i].ballSettings.customGravity);
            }
        }

        FirebaseController.RemoteConfig.Init(data, false);
    }

    /// <summary>
    /// Writes the config values straight into the referenced level prefab data, with the same two
    /// force multipliers applied to every level.
    /// </summary>
    private void SetGameParams()
    {
        float minForceMultiplayer = FirebaseController.RemoteConfig.GetFloat("minForceMultiplayer");
        float maxForceMultiplayer = FirebaseController.RemoteConfig.GetFloat("maxForceMultiplayer");

        for (int i = 0; i < levelsManagerPrefab.levels.Length; i++)
        {
            levelsManagerPrefab.levels[i].gameController.settins.minForce = FirebaseController.RemoteConfig.GetFloat("minStrikeForceLevel_" + i);
            levelsManagerPrefab.levels[i].gameController.settins.maxForce = FirebaseController.RemoteConfig.GetFloat("maxStrikeForceLevel_" + i);

            levelsManagerPrefab.levels[i].gameController.settins.minForceMultiplayer = minForceMultiplayer;
            levelsManagerPrefab.levels[i].gameController.settins.maxForceMultiplayer = maxForceMultiplayer;

            for (int j = 0; j < levelsManagerPrefab.levels[i].subLevels.Length; j++)
            {
                levelsManagerPrefab.levels[i].subLevels[j].strikesCount = FirebaseController.RemoteConfig.GetInt("strikesCountLevel_" + i + "_sublevel_" + j);
            }

            if (levelsManagerPrefab.levels[i].name.Equals("Moon_1"))
            {
                levelsManagerPrefab.levels[i].ballSettings.customGravity = FirebaseController.RemoteConfig.GetFloat("gravityMoon_1");
            }
            else if (levelsManagerPrefab.levels[i].name.Equals("Moon_2"))
            {
                levelsManagerPrefab.levels[i].ballSettings.customGravity = FirebaseController.RemoteConfig.GetFloat("gravityMoon_2");
            }
            else if (levelsManagerPrefab.levels[i].name.Equals("Moon_3"))
            {
                levelsManagerPrefab.levels[i].ballSettings.customGravity = FirebaseController.RemoteConfig.GetFloat("gravityMoon_3");
            }
        }
    }

    /// <summary>
    /// Returns one "key : value" line per config key. The first four lines are fixed literals, and
    /// the rest show the current level data, which after SetGameParams holds the applied values.
    /// </summary>
    public string GetConfigData()
    {
        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.AppendLine("cheatsAllBuilds : FALSE");
        stringBuilder.AppendLine("cheatsDebugBuilds : TRUE");

        stringBuilder.AppendLine("maxForceMultiplayer : 1.3");
        stringBuilder.AppendLine("minForceMultiplayer : 1");

        for (int i = 0; i < levelsManagerPrefab.levels.Length; i++)
        {
            stringBuilder.AppendLine("minStrikeForceLevel_" + i + " : " + levelsManagerPrefab.levels[i].gameController.settins.minForce);
            stringBuilder.AppendLine("maxStrikeForceLevel_" + i + " : " + levelsManagerPrefab.levels[i].gameController.settins.maxForce);

            for (int j = 0; j < levelsManagerPrefab.levels[i].subLevels.Length; j++)
            {
                stringBuilder.AppendLine("strikesCountLevel_" + i + "_sublevel_" + j + " : " + levelsManagerPrefab.levels[i].subLevels[j].strikesCount);
            }


            if (levelsManagerPrefab.levels[i].name.Equals("Moon_1"))
            {
                stringBuilder.AppendLine("gravityMoon_1 : " + levelsManagerPrefab.levels[i].ballSettings.customGravity);
            }
            else if (levelsManagerPrefab.levels[i].name.Equals("Moon_2"))
            {
                stringBuilder.AppendLine("gravityMoon_2 : " + levelsManagerPrefab.levels[i].ballSettings.customGravity);
            }
            else if (levelsManagerPrefab.levels[i].name.Equals("Moon_3"))
            {
                stringBuilder.AppendLine("gravityMoon_3 : " + levelsManagerPrefab.levels[i].ballSettings.customGravity);
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Unsubscribes so the consent window no longer calls Load on this destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        GdprWindowController.Instance.OnConfirm -= Load;
    }
}
