/*
 * Raises the inspector-assigned onEscapeButton event on each frame the "Cancel" input button goes
 * down.
 */
using UnityEngine;
using UnityEngine.Events;


public class BackKostyl : MonoBehaviour
{
    public UnityEvent onEscapeButton;

    void Update()
    {
        if (onEscapeButton != null)
        {
            if (Input.GetButtonDown("Cancel"))
            {
                onEscapeButton.Invoke();
            }
        }
    }
}
