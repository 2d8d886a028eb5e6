/*
 * One row of the privacy settings list: a description plus either a live toggle or a static point
 * marker. Both setters return the element so calls can be chained.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PrivacySettingsElement : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private Image point;
    [SerializeField]
    private Text description;

    public PrivacySettingsElement SetAction(Action<bool> action, bool currentState)
    {
        // Listeners are cleared before isOn is set, so setting the initial state fires no stale
        // handler and the new one is added afterwards. A null action hides the toggle and shows
        // the point instead.
        toggle.onValueChanged.RemoveAllListeners();
        toggle.isOn = currentState;
        if (action != null)
        {
            toggle.onValueChanged.AddListener((bool state) =>
            {
                action(state);
            });
            toggle.gameObject.SetActive(true);
            if (point != null)
            {
                point.gameObject.SetActive(false);
            }
        }
        else
        {
            toggle.gameObject.SetActive(false);
            if (point != null)
            {
                point.gameObject.SetActive(true);
            }
        }

        return this;
    }

    public PrivacySettingsElement SetDescription(string description)
    {
        if (this.description != null)
        {
            this.description.text = description;
        }
        return this;
    }
}
