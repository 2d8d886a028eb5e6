/*
 * Lists the shop's ball entries and the description templates for each unlock kind. GetItems
 * returns the entries of one unlock type in array order, in a new list that is empty when nothing
 * matches. OnValidate keeps the read-only fields in step with the array.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopDataSO: ScriptableObject
{
    [System.Serializable]
    public class ShopDataItem
    {
        [ReadOnly]
        public int id;
        [ReadOnly]
        public bool notified = true;
        [ReadOnly]
        public string description = "Will be setted automatically";
        [ReadOnly]
        public bool unlocked = true;

        public int price;
        public Shop.UnlockableType unlockableType;
        public Sprite preview;
        public Ball ballPrefab;
    }

    [Space]
    public ShopDataItem[] items;

    [Header("Descriptions")]
    public string playGamesDescription = "Play # games";
    public string shootHolesDescription = "Shoot # holes";
    public string daysDescription = "Play # days in a row";
    public string strikesDescription = "Strike ball # times";
    public string adsDescription = "Watch Ads Video # times";

    public List<ShopDataItem> GetItems(Shop.UnlockableType type)
    {
        List<ShopDataItem> result = new List<ShopDataItem>();
        for (int i = 0; i < items.Length; i++)
        {
            if(items[i].unlockableType == type)
            {
                result.Add(items[i]);
            }
        }

        return result;
    }

    private void OnValidate()
    {
        for(int i = 0; i < items.Length; i++)
        {
            // Ids always equal array positions, so reordering or inserting items in the inspector
            // renumbers every later entry.
            items[i].id = i;

            // Balls of type free are always marked unlocked in the editor.
            if (items[i].unlockableType == Shop.UnlockableType.free) items[i].unlocked = true;
            items[i].description = "Will be setted automatically";
        }
    }
}
