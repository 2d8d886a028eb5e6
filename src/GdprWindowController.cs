/*
 * Runs the first-launch consent flow. Start shows the consent window unless a persisted flag says
 * the user already accepted. Accepting stores that flag, calls Init on every SDK controller
 * registered so far, logs the consent event through FirebaseController and raises OnConfirm. The
 * settings button instead shows per-topic rows whose opt states live in PlayerPrefs, then returns
 * to the consent window. On later launches Start skips the window and does the init and OnConfirm
 * directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GdprWindowController : MonoBehaviour
{
    public Action OnConfirm = null;

    /// <summary>
    /// Deserialization target for the JSON config, so its field names must match the JSON keys.
    /// </summary>
    private class Urls
    {
        public string PrivacyPolicyUrl = "http://www.gamestudio.example/mobile-apps-privacy-policy/";
        public string TermsOfUseUrl = "http://www.gamestudio.example/terms-of-use/";
    }
    private static Urls parsedUrls = null;
    private List<SettingsElementLogic> settingsElements = null;

    /// <summary>
    /// One settings row. Its text is looked up once from its key, and its opt state is stored under
    /// the key plus _OPTIN.
    /// </summary>
    private class SettingsElementLogic
    {
        private string key = string.Empty;
        public string Text = string.Empty;

        public SettingsElementLogic(string key, bool isToggle)
        {
            this.key = key;
            Text = ExternalTextAssets.GetText(key);
            this.isToggle = isToggle;
        }

        public bool isToggle { get; private set; }

        public bool OptStatus
        {
            get
            {
                // Unset keys read as 1, so every topic counts as opted in until the user turns it
                // off.
                return PlayerPrefs.GetInt(key + "_OPTIN", 1) == 1;
            }
            private set
            {
                PlayerPrefs.SetInt(key + "_OPTIN", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public void SetOptStatus(bool enabled)
        {
            OptStatus = enabled;
        }
    }

    private static GdprWindowController s_Instance = null;

    [SerializeField]
    private WindowController gdprWindow;
    [SerializeField]
    private PrivacySettingsObject settingsWindow;

    /// <summary>
    /// Persisted so the consent window appears on each launch only until the user accepts once.
    /// </summary>
    private bool isConfirmed
    {
        get
        {
            return PlayerPrefs.GetInt("GDPR_CONFIRMED", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("GDPR_CONFIRMED", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public bool IsConfirmed
    {
        get
        {
            return isConfirmed;
        }
    }

    public static GdprWindowController Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(GdprWindowController)) as GdprWindowController;
                if (s_Instance == null)
                {
                    GameObject controller = new GameObject(typeof(GdprWindowController).Name);
                    DontDestroyOnLoad(controller);
                    s_Instance = controller.AddComponent(typeof(GdprWindowController)) as GdprWindowController;
                }
                else
                {
                    DontDestroyOnLoad(s_Instance.gameObject);
                }
            }
            return s_Instance;
        }
    }

    public static string PrivacyPolicyUrl
    {
        get
        {
            // Parsed lazily on first access of either URL and cached for the rest of the session.
            if (parsedUrls == null)
            {
                ParseConfig();
            }
            return parsedUrls.PrivacyPolicyUrl;
        }
    }
    public static string TermsOfUseUrl
    {
        get
        {
            if (parsedUrls == null)
            {
                ParseConfig();
            }
            return parsedUrls.TermsOfUseUrl;
        }
    }

    List<AbstractSDKController> affectedControllers = null;

    /// <summary>
    /// Only controllers registered before the accept click, or before Start when consent is already
    /// stored, get initialised; a repeated registration is ignored.
    /// </summary>
    public void RegisterSDKController(AbstractSDKController newController)
    {
        if (affectedControllers == null)
        {
            affectedControllers = new List<AbstractSDKController>();
        }
        if (!affectedControllers.Contains(newController))
        {
            affectedControllers.Add(newController);
        }
    }

    public static string AdvertisingId { get; private set; }
    public static Action OnUserOptOut = null;
    public static Action OnUserApplyAgreement = null;

    private static UnityEngine.Application.AdvertisingIdentifierCallback advertisingIdCallback = null;

    /// <summary>
    /// As in FirebaseController, a duplicate returns after Destroy, so only the kept instance
    /// requests the advertising ID.
    /// </summary>
    private void Awake()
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

        // Stays null until the platform callback delivers an ID. The callback delegate is created
        // once and kept in a static field.
        AdvertisingId = null;
        if (advertisingIdCallback == null)
        {
            advertisingIdCallback = (string advertisingId, bool trackingEnabled, string error) =>
            {
                AdvertisingId = advertisingId;
            };
        }
        Application.RequestAdvertisingIdentifierAsync(advertisingIdCallback);
    }

    private static readonly string fileName = "privacyUrls";

    private static void ParseConfig()
    {
        TextAsset info = Resources.Load<TextAsset>(fileName);
        // When the resource is missing, a new Urls instance with its built-in values is used
        // instead.
        if (info != null)
        {
            parsedUrls = JsonUtility.FromJson<Urls>(info.text);
        }
        else
        {
            parsedUrls = new Urls();
        }
    }

    private void ParseSettingsElements()
    {
        settingsElements = new List<SettingsElementLogic>();
        // The first two rows are toggles; the other three are shown as read-only markers of their
        // stored state.
        settingsElements.Add(new SettingsElementLogic("privacytext_content", true));
        settingsElements.Add(new SettingsElementLogic("privacytext_ads", true));
        settingsElements.Add(new SettingsElementLogic("privacytext_saves", false));
        settingsElements.Add(new SettingsElementLogic("privacytext_analytics", false));
        settingsElements.Add(new SettingsElementLogic("privacytext_social", false));
    }

    private void Start()
    {
        if (!isConfirmed)
        {
            ShowGdprWindow();
        }
        else
        {
            InitAffectedControllers();
            if (OnConfirm != null)
            {
                OnConfirm.Invoke();
            }
        }
    }

    private void ShowGdprWindow()
    {
        gdprWindow
            .SetDescription(ExternalTextAssets.GetText("gdprtext"))
            .SetPositiveButton(ExternalTextAssets.GetText("gdpracceptbtn"), () =>
            {
                gdprWindow.Hide();
                OnAcceptClick();
            })
            .SetNegativeButton(ExternalTextAssets.GetText("gdprsettingsbtn"), () =>
            {
                gdprWindow.Hide();
                OnSettingsClick();
            })
            .Show();
    }

    private void OnAcceptClick()
    {
        isConfirmed = true;

        InitAffectedControllers();

        // Controllers are initialised just before this call. If Firebase's asynchronous check has
        // not finished yet, LogGDPRAccept queues itself instead of dropping the event.
        FirebaseController.Instance.LogGDPRAccept();
        if (OnConfirm != null)
        {
            OnConfirm();
        }
    }

    private void OnSettingsClick()
    {
        if (settingsElements == null)
        {
            ParseSettingsElements();
        }

        // Cleared first so reopening the settings does not stack a second set of rows.
        settingsWindow.RemoveAllElements();

        settingsWindow.SetDescription(ExternalTextAssets.GetText("privacytext"));
        if (settingsElements != null)
        {
            foreach (var se in settingsElements)
            {
                if (se.isToggle)
                {
                    // foreach gives each iteration its own se, so each toggle writes to its own
                    // row's key. The change is saved at once, not when the save button is pressed.
                    settingsWindow.SetElement(se.Text, (bool state) =>
                    {
                        se.SetOptStatus(state);
                    }, se.OptStatus);
                }
                else
                {
                    settingsWindow.SetElement(se.Text, null, se.OptStatus);
                }
            }
        }
        settingsWindow.SetAfterTipsText(ExternalTextAssets.GetText("privacytext_aftertips"))
            .SetPositiveButton(ExternalTextAssets.GetText("privacysavebtn"), () =>
            {
                settingsWindow.Hide();
                OnPrivacySaveClick();
            })
            .Show();
    }

    private void OnPrivacySaveClick()
    {
        // Save returns to the consent window only while consent is pending. When the window was
        // opened later through OpenPrivacySettings it just closes, since the toggles have already
        // written their states.
        if (!isConfirmed)
        {
            ShowGdprWindow();
        }
    }

    private void InitAffectedControllers()
    {
        if (affectedControllers != null)
        {
            foreach (var controller in affectedControllers)
            {
                controller.Init();
            }
        }
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL(PrivacyPolicyUrl);
    }

    public void OpenTermsOfUse()
    {
        Application.OpenURL(TermsOfUseUrl);
    }

    public void OpenPrivacySettings()
    {
        OnSettingsClick();
    }
}
