/*
 * Extends the generic window with a grid of privacy rows and a trailing tips text, both hidden in
 * Awake. SetElement instantiates the row prefab into the grid and reveals the grid, and
 * RemoveAllElements clears the rows. SetAfterTipsText shows the tips and keeps them as the grid's
 * last child, below the rows.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PrivacySettingsObject : WindowController
{
    [SerializeField]
    private Text afterTipsText;
    [SerializeField]
    private GridLayoutGroup elementsGrid;
    [SerializeField]
    private PrivacySettingsElement elementPrefab;

    protected override void Awake()
    {
        base.Awake();
        if (elementsGrid != null)
        {
            elementsGrid.gameObject.SetActive(false);
        }
        if (afterTipsText != null)
        {
            afterTipsText.gameObject.SetActive(false);
        }
    }

    public PrivacySettingsObject RemoveAllElements()
    {
        // Destroy is deferred to the end of the frame, so childCount and the indices stay stable
        // through this loop. Deactivating first hides each row at once, and the tips text is
        // skipped when it is a child of the grid.
        for (int i = 0; i < elementsGrid.transform.childCount; i++)
        {
            Transform child = elementsGrid.transform.GetChild(i);
            if (afterTipsText != null && child == afterTipsText.transform)
            {
                continue;
            }
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
        return this;
    }

    public PrivacySettingsObject SetElement(string text, Action<bool> action, bool currentState = true)
    {
        PrivacySettingsElement el = Instantiate(elementPrefab);
        el.transform.SetParent(elementsGrid.transform);
        // SetParent keeps the world scale by default, so the local scale is reset to one to match
        // the prefab.
        el.transform.localScale = Vector3.one;

        el.SetDescription(text)
            .SetAction(action, currentState);

        if (elementsGrid != null)
        {
            if (!elementsGrid.gameObject.activeSelf)
            {
                elementsGrid.gameObject.SetActive(true);
            }
        }

        if (afterTipsText != null)
        {
            // Moves the tips text back below the row just added; this happens only after
            // SetAfterTipsText has activated it.
            if (afterTipsText.gameObject.activeSelf)
            {
                afterTipsText.transform.SetAsLastSibling();
            }
        }

        return this;
    }

    public PrivacySettingsObject SetAfterTipsText(string text)
    {
        if (afterTipsText != null)
        {
            afterTipsText.text = text;
            afterTipsText.gameObject.SetActive(true);
            afterTipsText.transform.SetAsLastSibling();
        }

        return this;
    }
}
