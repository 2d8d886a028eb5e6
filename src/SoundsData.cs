/*
 * Holds sound entries. On each inspector change, every entry is named after its type, and sequence
 * entries get maxActive set to 1.
 */
using UnityEngine;

public class SoundsData : ScriptableObject
{
    public SoundsManager.SoundItem[] sounds;
    private void OnValidate()
    {
        if(sounds == null)
        {
            return;
        }
        foreach(var item in sounds)
        {
            item.name = item.type.ToString();
            if (item.isSequence) item.maxActive = 1;
        }

    }
}
