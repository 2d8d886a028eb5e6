/*
 * Base window that is shown and hidden by fading the alpha of its required CanvasGroup. Awake
 * hides the optional title, description and two buttons, and each is revealed only when its setter
 * is called. The setters return the window so calls can be chained before Show.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class WindowController : MonoBehaviour
{
    private CanvasGroup thisCanvasGroup;

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Button positiveButton;
    [SerializeField]
    private Button negativeButton;

    public float fadeTime = 0.5f;

    protected virtual void Awake()
    {
        thisCanvasGroup = GetComponent<CanvasGroup>();
        // Starts invisible and non-interactive, with no fade.
        Hide(true);
        if (titleText != null)
        {
            titleText.gameObject.SetActive(false);
        }
        if (descriptionText != null)
        {
            descriptionText.gameObject.SetActive(false);
        }
        if (positiveButton != null)
        {
            positiveButton.gameObject.SetActive(false);
        }
        if (negativeButton != null)
        {
            negativeButton.gameObject.SetActive(false);
        }
    }

    public WindowController SetTitle(string text)
    {
        if (titleText != null)
        {
            titleText.text = text;
            titleText.gameObject.SetActive(true);
        }
        return this;
    }

    public WindowController SetDescription(string text)
    {
        if (descriptionText != null)
        {
            descriptionText.text = text;
            descriptionText.gameObject.SetActive(true);
        }
        return this;
    }

    public WindowController SetPositiveButton(string text, Action action)
    {
        if (positiveButton != null)
        {
            // Old listeners are removed so setting the button again replaces the previous action
            // instead of stacking it.
            positiveButton.onClick.RemoveAllListeners();
            positiveButton.onClick.AddListener(() =>
            {
                action.Invoke();
            });
            positiveButton.gameObject.SetActive(true);

        }
        return this;
    }

    public WindowController SetNegativeButton(string text, Action action)
    {
        if (negativeButton != null)
        {
            negativeButton.onClick.RemoveAllListeners();
            negativeButton.onClick.AddListener(() =>
            {
                action.Invoke();
            });
            negativeButton.gameObject.SetActive(true);
        }
        return this;
    }

    public void Show(bool noAnimation = false)
    {
        // Input is enabled at once, before the fade finishes.
        thisCanvasGroup.interactable = true;
        thisCanvasGroup.blocksRaycasts = true;
        if (noAnimation)
        {
            thisCanvasGroup.alpha = 1f;
        }
        else
        {
            StartCoroutine(FadeCanvasGroup(1f));
        }
    }
    public void Hide(bool noAnimation = false)
    {
        // Returns quietly if called before Awake has cached the CanvasGroup.
        if (thisCanvasGroup == null)
        {
            return;
        }
        thisCanvasGroup.interactable = false;
        thisCanvasGroup.blocksRaycasts = false;
        if (noAnimation)
        {
            thisCanvasGroup.alpha = 0f;
        }
        else
        {
            StartCoroutine(FadeCanvasGroup(0f));
        }
    }

    /// <summary>
    /// Lerps from the starting alpha toward fadeTo over fadeTime seconds of unscaled time, so it
    /// still runs when Time.timeScale is 0. For example, with fadeTime 0.5 from alpha 0, the alpha
    /// is 0.5 after 0.25 s. When fadeTime is 0 or less the loop is skipped and the final line sets
    /// the target at once.
    /// </summary>
    private IEnumerator FadeCanvasGroup(float fadeTo)
    {
        float timer = 0f;
        float currentAlpha = thisCanvasGroup.alpha;
        while (timer < fadeTime)
        {
            timer += Time.unscaledDeltaTime;
            thisCanvasGroup.alpha = Mathf.Lerp(currentAlpha, fadeTo, timer / fadeTime);
            yield return null;
        }
        thisCanvasGroup.alpha = fadeTo;
    }
}
