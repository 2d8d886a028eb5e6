/*
 * Drives the settings panel: the sound and music buttons switch their volumes between 0 and 1 and
 * update their "on" indicators. It shows the advertising ID and the device ID, and it passes the
 * privacy, terms and policy buttons on to GdprWindowController.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsController : MonoBehaviour
{
    public GameObject mainPanel;
    public GameObject musicOn;
    public GameObject soundsOn;
    public Text appIdText;
    public Text deviceID;

    public void Awake()
    {
        // Both volumes are set to 0 each time this component awakes.
        SoundsManager.SoundsVolume = 0f;
        SoundsManager.MusicVolume = 0f;
    }

    public void Show(bool show)
    {
        mainPanel.SetActive(show);

        if (show)
        {
            // An indicator shows as on only when the volume is exactly 1.
            soundsOn.SetActive(SoundsManager.SoundsVolume == 1f);
            musicOn.SetActive(SoundsManager.MusicVolume == 1f);

            // Without an advertising ID, the user ID label keeps its previous text.
            if (GdprWindowController.AdvertisingId != null)
            {
                appIdText.text = "User ID: " + GdprWindowController.AdvertisingId;
            }
            deviceID.text = "Device ID: " + SystemInfo.deviceUniqueIdentifier;
        }
    }

    public void OnSoundsButton()
    {
        // Any nonzero volume becomes 0 and zero becomes 1.
        SoundsManager.SoundsVolume = SoundsManager.SoundsVolume != 0 ? 0 : 1;
        soundsOn.SetActive(SoundsManager.SoundsVolume == 1f);
    }

    public void OnMusicButton()
    {
        SoundsManager.MusicVolume = SoundsManager.MusicVolume != 0 ? 0 : 1;
        musicOn.SetActive(SoundsManager.MusicVolume == 1f);
    }

    public void PrivacySettings()
    {
        GdprWindowController.Instance.OpenPrivacySettings();
    }

    public void TermsOfUse()
    {
        GdprWindowController.Instance.OpenTermsOfUse();
    }

    public void PrivacyPolicy()
    {
        GdprWindowController.Instance.OpenPrivacyPolicy();
    }

}
