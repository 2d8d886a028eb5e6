/*
 * Wraps Firebase for the game. Init starts an asynchronous dependency check, and its result sets
 * the shared static flags that every analytics and remote config call tests first. Calls made
 * before Firebase is ready are handled in one of three ways: most event logs are dropped, the
 * consent event and remote config setup are queued on callOnReadyToUse, and the consent choice is
 * parked in setOptDelayed. OnReadyToUse replays the queue before applying the opt choice. The
 * nested RemoteConfig class sets defaults and fetches on a coroutine hosted by the singleton. It
 * serves values from Firebase when active and from the supplied defaults otherwise.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using Firebase.Extensions;
using Firebase.RemoteConfig;
using System.Threading.Tasks;
using UnityEngine;

public class FirebaseController : AbstractSDKController
{
    /// <summary>
    /// Gates the verbose Debug.Log output in this class; the instance ID token log in
    /// LogcatInstanceID ignores it.
    /// </summary>
    private static bool printDebug = false;

    /// <summary>
    /// Holds the one kept instance. Both Awake and the Instance getter fill it, and Awake destroys
    /// any other copy.
    /// </summary>
    private static FirebaseController s_Instance = null;
    /// <summary>
    /// Static so the nested RemoteConfig class can read it. It becomes true only when the
    /// dependency check reports Available, and nothing in this class sets it back to false.
    /// </summary>
    private static bool isActive = false;
    /// <summary>
    /// Multicast callback run once after the dependency check succeeds; LogGDPRAccept and
    /// RemoteConfig.Init append to it with +=.
    /// </summary>
    private Action callOnReadyToUse = null;
    private static bool isBroken = false;
    private Action callOnNotSafeToUse = null;
    /// <summary>
    /// Holds only the latest OptIn or OptOut request made before Firebase is ready, because each
    /// assignment replaces the previous one.
    /// </summary>
    private Action setOptDelayed = null;

    public static FirebaseController Instance
    {
        get
        {
            // Lazily finds a controller already in the scene or creates a new GameObject for one,
            // and marks it DontDestroyOnLoad so it outlives scene loads. Because of this, touching
            // Instance from RemoteConfig.Init creates the controller if none exists yet.
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(FirebaseController)) as FirebaseController;
                if (s_Instance == null)
                {
                    GameObject controller = new GameObject(typeof(FirebaseController).Name);
                    DontDestroyOnLoad(controller);
                    s_Instance = controller.AddComponent(typeof(FirebaseController)) as FirebaseController;
                }
                else
                {
                    DontDestroyOnLoad(s_Instance.gameObject);
                }
            }
            return s_Instance;
        }
    }
    /// <summary>
    /// The first instance claims the singleton. Any other instance is destroyed and returns before
    /// base.Awake, so only the kept one runs the base setup, and edit-mode calls are ignored.
    /// </summary>
    protected override void Awake()
    {
        if (!Application.isPlaying) { return; }
        if (s_Instance == null)
        {
            s_Instance = this;
            DontDestroyOnLoad(transform.gameObject);
        }
        else if (this != s_Instance)
        {
            Destroy(gameObject);
            return;
        }
        base.Awake();
    }

    private void InitFirebase()
    {
        // The continuation runs on the Unity main thread, so the callbacks it triggers may start
        // coroutines.
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task => {
            var dependencyStatus = task.Result;
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                OnReadyToUse();
            }
            else
            {
                if (printDebug)
                {
                    UnityEngine.Debug.Log(String.Format("Firebase is not safe to use here. Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                }
                OnNotSafeToUse();
            }
        });
    }

    /// <summary>
    /// isActive is set before the callbacks run, so a queued LogGDPRAccept or RemoteConfig setup
    /// takes its active branch instead of queuing itself again. The order is: queued callbacks,
    /// then the delayed opt choice, then the token log.
    /// </summary>
    private void OnReadyToUse()
    {
        isActive = true;
        if (printDebug)
        {
            UnityEngine.Debug.Log("Firebase is ready to use");
        }
        if (callOnReadyToUse != null)
        {
            callOnReadyToUse();
        }
        if (setOptDelayed != null)
        {
            setOptDelayed();
        }
        LogcatInstanceID();
    }

    private static Action<Task<string>> instanceIdLogHandler = null;

    /// <summary>
    /// The handler is built once and cached in a static field. This is plain ContinueWith, not the
    /// main-thread variant used in InitFirebase. The token is logged only when the task finished
    /// without fault or cancellation.
    /// </summary>
    private void LogcatInstanceID()
    {
        var task = Firebase.InstanceId.FirebaseInstanceId.DefaultInstance.GetTokenAsync();
        if (instanceIdLogHandler == null)
        {
            instanceIdLogHandler = (Task<string> logInstanceId) =>
            {
                if (!logInstanceId.IsCanceled && !logInstanceId.IsFaulted && logInstanceId.IsCompleted)
                {
                    UnityEngine.Debug.Log(String.Format("Firebase Instance ID Token {0}", logInstanceId.Result));
                }
            };
        }
        task.ContinueWith(instanceIdLogHandler);
    }

    /// <summary>
    /// Runs failure callbacks such as the one RemoteConfig.Init registers, which raises OnFetched
    /// so code waiting on a fetch still gets its signal and carries on with defaults.
    /// </summary>
    private void OnNotSafeToUse()
    {
        isBroken = true;
        if (callOnNotSafeToUse != null)
        {
            callOnNotSafeToUse();
        }
    }

    public void ResetAnalyticsData()
    {
        // The event methods below return silently while inactive, so events sent before readiness
        // are lost; only LogGDPRAccept queues itself instead.
        if (!isActive) { return; }
        FirebaseAnalytics.ResetAnalyticsData();
        if (printDebug)
        {
            UnityEngine.Debug.Log("ResetAnalyticsData");
        }
    }
    /// <summary>
    /// Calls base.OptIn and base.OptOut rather than this class's overrides. Those overrides call
    /// back into this method while active and would recurse without end.
    /// </summary>
    public void SetAnalyticsCollectionEnabled(bool enabled)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(enabled);
        if (enabled)
        {
            base.OptIn();
        }
        else
        {
            base.OptOut();
        }
        if (printDebug)
        {
            UnityEngine.Debug.Log("SetAnalyticsCollectionEnabled: " + enabled);
        }
    }

    public void LogCustomEvent(string name)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent(name);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogCustomEvent: " + name);
        }
    }
    /// <summary>
    /// The three overloads reach the FirebaseAnalytics.LogEvent overload that matches the value
    /// type: int, string or float.
    /// </summary>
    public void LogCustomEvent(string name, string param, int value)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent(name, param, value);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogCustomEvent: " + name + " (" + param + "; " + value + ")");
        }
    }
    public void LogCustomEvent(string name, string param, string value)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent(name, param, value);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogCustomEvent: " + name + " (" + param + "; " + value + ")");
        }
    }
    public void LogCustomEvent(string name, string param, float value)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent(name, param, value);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogCustomEvent: " + name + " (" + param + "; " + value + ")");
        }
    }
    public void LogLevelStart(int number)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent("levelStart", FirebaseAnalytics.ParameterLevel, number);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogLevelStart: " + number);
        }
    }
    public void LogLevelComplete(int number)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent("levelComplete", FirebaseAnalytics.ParameterLevel, number);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogLevelComplete: " + number);
        }
    }
    public void LogLevelFailed(int number, int attempt)
    {
        if (!isActive) { return; }
        // Two parameters need the Parameter array form, since the single-pair LogEvent overload
        // carries one name and one value.
        Parameter[] parameters = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterLevel, number),
            new Parameter("attempts_count", attempt)
        };
        FirebaseAnalytics.LogEvent("levelFailed", parameters);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogLevelFailed: " + number + ", attempt " + attempt);
        }
    }
    public void LogTutorialComplete(int step = 0)
    {
        if (!isActive) { return; }
        // Step 0 (the default) or any negative value logs the bare event; for example, step 3 logs
        // tutorialComplete with step=3.
        if (step > 0)
        {
            FirebaseAnalytics.LogEvent("tutorialComplete", "step", step);
        }
        else
        {
            FirebaseAnalytics.LogEvent("tutorialComplete");
        }
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogTutorialComplete: " + step);
        }
    }
    public void LogPlayerDies(int number, int attempt)
    {
        if (!isActive) { return; }
        Parameter[] parameters = new Parameter[]
        {
            new Parameter(FirebaseAnalytics.ParameterLevel, number),
            new Parameter("attempts_count", attempt)
        };
        FirebaseAnalytics.LogEvent("playerDies", parameters);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogPlayerDies: " + number + ", attempt " + attempt);
        }
    }
    public void LogEquip(string name)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent("Equip", "name", name);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogEquip: " + name);
        }
    }
    public void LogErrorShown(string message)
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent("errorShown", FirebaseAnalytics.ParameterValue, message);
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogErrorShown: " + message);
        }
    }
    public void LogUserLogin()
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent("userLogin");
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogUserLogin");
        }
    }
    public void LogUserLogout()
    {
        if (!isActive) { return; }
        FirebaseAnalytics.LogEvent("userLogout");
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogUserLogout");
        }
    }
    public void LogGDPRAccept()
    {
        if (!isActive)
        {
            // Before readiness the method adds itself to callOnReadyToUse so the event is logged
            // once Firebase is ready. Each early call adds another entry, so two early calls log
            // two events.
            callOnReadyToUse += LogGDPRAccept;
            return;
        }
        FirebaseAnalytics.LogEvent("GDPRAccept");
        if (printDebug)
        {
            UnityEngine.Debug.Log("LogGDPRAccept");
        }
    }

    /// <summary>
    /// Static wrapper that reads the outer class's private static isActive and printDebug, and
    /// borrows the singleton to host its fetch coroutine.
    /// </summary>
    public static class RemoteConfig
    {
        /// <summary>
        /// Raised after every fetch attempt, or instead when Firebase proves unusable after Init
        /// was queued, so subscribers know when to read values.
        /// </summary>
        public static Action OnFetched = null;
        public static Dictionary<string, object> defaults = null;

        /// <summary>
        /// Persisted in PlayerPrefs so it survives restarts; it decides whether a fetch may accept
        /// cached values.
        /// </summary>
        private static bool isFetchedOnce
        {
            get
            {
                return PlayerPrefs.GetInt("REMOTECONFIG_FETCHED", 0) == 1;
            }

            set
            {
                PlayerPrefs.SetInt("REMOTECONFIG_FETCHED", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Stores the defaults at once, so the getters return them even before Firebase is ready.
        /// While inactive, setup is queued on the ready callback and OnFetched on the failure
        /// callback, so subscribers get a signal whichever outcome InitFirebase reports.
        /// </summary>
        public static void Init(Dictionary<string, object> defaults, bool activateAfterFetch = true)
        {
            RemoteConfig.defaults = defaults;
            if (isActive)
            {
                InitInternal(defaults, activateAfterFetch);
            }
            else
            {
                Instance.callOnReadyToUse += () =>
                {
                    InitInternal(defaults, activateAfterFetch);
                };
                Instance.callOnNotSafeToUse += () =>
                {
                    if (OnFetched != null)
                    {
                        OnFetched();
                    }
                };
            }
        }

        /// <summary>
        /// Defaults are set before the fetch starts. The coroutine runs on the singleton because
        /// this static class cannot host one itself.
        /// </summary>
        private static void InitInternal(Dictionary<string, object> defaults, bool activateAfterFetch)
        {
            FirebaseRemoteConfig.SetDefaults(defaults);
            Instance.StartCoroutine(Fetch(activateAfterFetch));
        }

        private static Action fetchAndActivateAction = null;

        public static void ActivateFetched()
        {
            if (isActive)
            {
                FirebaseRemoteConfig.ActivateFetched();
                if (printDebug)
                {
                    UnityEngine.Debug.Log("RemoteConfig is activate fetched");
                }
            }
        }

        private static IEnumerator Fetch(bool activateAfterFetch)
        {
            if (printDebug)
            {
                UnityEngine.Debug.Log("RemoteConfig is fetching");
            }
            // The first fetch ever recorded in PlayerPrefs uses zero cache expiration to force
            // fresh values. Later fetches accept cached ones within the default expiration.
            TimeSpan cacheValidityTime = FirebaseRemoteConfig.DefaultCacheExpiration;
            if (!isFetchedOnce)
            {
                cacheValidityTime = new TimeSpan(0);
            }
            Task asyncTask = FirebaseRemoteConfig.FetchAsync(cacheValidityTime);
            // Polls once per frame, keeping the steps after the fetch on the main thread.
            // IsCompleted is also true for faulted or canceled tasks, so the flag, activation and
            // OnFetched follow any outcome.
            while (!asyncTask.IsCompleted)
            {
                yield return null;
            }
            isFetchedOnce = true;
            if (activateAfterFetch)
            {
                ActivateFetched();
            }
            if (OnFetched != null)
            {
                OnFetched();
            }
            if (printDebug)
            {
                UnityEngine.Debug.Log("RemoteConfig is fetched");
            }
        }

        /// <summary>
        /// All four getters use the same lookup order: Firebase's value when active, else the
        /// stored default for the key, else the type's default (empty string, 0 or false). Defaults
        /// are unboxed with a direct cast, so each must be stored as exactly the requested type,
        /// such as an int for GetInt.
        /// </summary>
        public static string GetString(string key)
        {
            //Return [key, value] from Remote Config
            if (isActive)
            {
                return FirebaseRemoteConfig.GetValue(key).StringValue;
            }
            if (defaults != null && defaults.ContainsKey(key))
            {
                return (string)defaults[key];
            }
            return string.Empty;
        }
        public static int GetInt(string key)
        {
            //Return [key, value] from Remote Config
            if (isActive)
            {
                // LongValue is narrowed with an unchecked cast, so values outside int range wrap;
                // for example, 4294967297 becomes 1.
                return (int)FirebaseRemoteConfig.GetValue(key).LongValue;
            }
            if (defaults != null && defaults.ContainsKey(key))
            {
                return (int)defaults[key];
            }
            return 0;
        }
        public static float GetFloat(string key)
        {
            //Return [key, value] from Remote Config
            if (isActive)
            {
                return (float)FirebaseRemoteConfig.GetValue(key).DoubleValue;
            }
            if (defaults != null && defaults.ContainsKey(key))
            {
                return (float)defaults[key];
            }
            return 0;
        }
        public static bool GetBool(string key)
        {
            //Return [key, value] from Remote Config
            if (isActive)
            {
                return FirebaseRemoteConfig.GetValue(key).BooleanValue;
            }
            if (defaults != null && defaults.ContainsKey(key))
            {
                return ((bool)defaults[key]);
            }
            return false;
        }
    }

    /// <summary>
    /// Only starts the asynchronous dependency check; nothing here is active until it completes.
    /// </summary>
    public override void Init()
    {
        InitFirebase();
    }
    /// <summary>
    /// While inactive, only the request is stored, replacing any earlier one, and OnReadyToUse
    /// applies it later.
    /// </summary>
    public override void OptIn()
    {
        if (isActive)
        {
            SetAnalyticsCollectionEnabled(true);
        }
        else
        {
            setOptDelayed = () =>
            {
                SetAnalyticsCollectionEnabled(true);
            };
        }
    }
    public override void OptOut()
    {
        if (isActive)
        {
            SetAnalyticsCollectionEnabled(false);
        }
        else
        {
            setOptDelayed = () =>
            {
                SetAnalyticsCollectionEnabled(false);
            };
        }
    }
    public override string GetPrivacySettingsDescription()
    {
        //You can use External Texts Settings and add [key, value]
        return ExternalTextAssets.GetText("privacytext_analytics");
    }
}
