/*
 * Starts every listed Scaler at once and invokes one callback after the last finishes, counting
 * completions in a shared counter.
 */
using UnityEngine;

public class ScalersController : MonoBehaviour {

    public Scaler[] items;

    int scaledCount;

    public void StartScaling(System.Action onDoneCallback)
    {
        scaledCount = 0;
        for (int i = 0; i < items.Length; i++)
            items[i].StartScaling(
                delegate(Scaler scaler)
                {
                    scaledCount++;
                    // Since completion is compared with items.Length, an empty array never invokes
                    // the callback.
                    if (scaledCount == items.Length && onDoneCallback != null)
                        onDoneCallback();
                });
    }

    public void Reset()
    {
        for (int i = 0; i < items.Length; i++)
            items[i].ResetScale();
    }
}
