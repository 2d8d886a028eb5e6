/*
 * One tile of the shop row: Init binds it to a data item and draws its sprite, half-transparent
 * when locked, with a badge while unseen. Clicks go through the parameterless Select to
 * Shop.Select, and Shop then drives the selection marker and the badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    [ReadOnly] public int id;

    public Image previewImage;
    public GameObject notificationIcon;
    public GameObject selectedIcon;
    private ShopDataSO.ShopDataItem dataItem;

    public void Init(ShopDataSO.ShopDataItem shopDataItem)
    {
        dataItem = shopDataItem;
        id = shopDataItem.id;
        previewImage.sprite = shopDataItem.preview;
        previewImage.color = dataItem.unlocked ? Color.white : new Color(1, 1, 1, 0.5f);
        notificationIcon.SetActive(!dataItem.notified);
    }

    public void Select(bool select)
    {
        selectedIcon.SetActive(select);
    }

    public void UpdateNotification()
    {
        notificationIcon.SetActive(!dataItem.notified);
    }

    public void Select()
    {
        dataItem.notified = true;
        Shop.Instance.Select(id);
    }
}
