/*
 * On each enable, blinks blinkTarget off for one frame and, if a container is set, resizes it to
 * fit its grid and text once the parent canvas group is visible. Any run of either coroutine still
 * tracked from an earlier enable is stopped before a new one starts.
 */
using System.Collections;
using UnityEngine;

public class OnenableKostyl : MonoBehaviour
{
    public CanvasGroup parentCanvasGroup;
    public RectTransform container;
    public RectTransform grid;
    public RectTransform text;
    public GameObject blinkTarget;

    public float yOffset = 10f;

    private Coroutine coroutineBlink;
    private Coroutine coroutineContainer;

    void OnEnable()
    {
        if (coroutineBlink != null)
        {
            StopCoroutine(coroutineBlink);
        }

        coroutineBlink = StartCoroutine(Blink());

        if (container != null)
        {
            if (coroutineContainer != null)
            {
                StopCoroutine(coroutineContainer);
            }

            coroutineContainer = StartCoroutine(ResizeContainer());
        }
    }

    IEnumerator Blink()
    {
        // Deactivating for one frame and then reactivating re-enables the object and its children.
        blinkTarget.SetActive(false);

        yield return null;
        blinkTarget.SetActive(true);

        coroutineBlink = null;
    }

    IEnumerator ResizeContainer()
    {
        // Waits while the canvas group is fully transparent.
        while (parentCanvasGroup.alpha == 0f)
        {
            yield return null;
        }

        Vector2 size = container.sizeDelta;
        float width = size.x;

        // The height is first set to yOffset and the loop runs while it still equals yOffset, so
        // each frame recomputes it until the children report a size: grid 200 plus text 40 plus
        // offset 10 gives 250 and ends the loop, while zero-height children keep it at 10 and
        // looping.
        container.sizeDelta = new Vector2(width, yOffset);

        while (container.sizeDelta.y == yOffset)
        {
            yield return null;
            if (container != null)
            {
                if (grid != null)
                {
                    container.sizeDelta = new Vector2(width, grid.sizeDelta.y + text.sizeDelta.y + yOffset);
                }
                else
                {
                    container.sizeDelta = new Vector2(width, text.sizeDelta.y + yOffset);
                }
            }
            coroutineContainer = null;
        }
    }
}
