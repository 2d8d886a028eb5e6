/*
 * Keeps the ball-skin shop. Unlock and notification flags live on the ScriptableObject items and
 * are mirrored to PlayerPrefs by item index, while Awake loads the selected ball and the saved
 * coins. OnEnable(bool) rebuilds the ShopItem views, the progress counters and the notification
 * badges from that data. Select either equips an unlocked ball or shows the unlock terms of a
 * locked one, then calls OnEnable(false) to refresh. Coins come in two pools: CoinsCount holds
 * coins earned in the current run, and PlayerCoinsCount holds the saved balance that
 * SaveEarnedCoins merges them into. UnlockBall receives progress counts and opens the reveal
 * panel, which UiController closes through UseNewBall.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shop : MonoBehaviour
{
    /// <summary>
    /// Cached by the Instance getter, which finds it lazily in the scene on first access.
    /// </summary>
    private static Shop instance;

    [SerializeField] private ShopDataSO shopData;
    [SerializeField] private Scrollbar horizontalScroll;
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject buttonBuy;
    [SerializeField] public GameObject openBallPanel;
    [SerializeField] private Image openBallPreview;
    [SerializeField] private Image onButtonPreview;
    [SerializeField] private GameObject[] notifyIcons;
    [SerializeField] private Text[] progressTexts;
    [SerializeField] private Text descriptionText;
    [SerializeField] private Text priceText;
    [SerializeField] private Image previewImage;

    [SerializeField] private ShopItem[] shopItems;
    [SerializeField] private GameObject[] selectedIndicators;

    [SerializeField, Range(0, 1)] private float lockedAlpha = 0.5f;

    /// <summary>
    /// Equipped ball index, persisted as SelectedBall and read by GetSelectedBallPrefab.
    /// </summary>
    private int selectedBall;
    /// <summary>
    /// Index shown in the preview; it can point to a locked ball while selectedBall stays on the
    /// equipped one.
    /// </summary>
    private int activeBallIndex;
    /// <summary>
    /// Index into shopItems of the most recent unlock, read by UseNewBall.
    /// </summary>
    private int lastUnlockedId;

    /// <summary>
    /// Coins earned in the current run, kept only in memory until SaveEarnedCoins merges them.
    /// </summary>
    private int coinsCount;
    /// <summary>
    /// Saved coin balance, and the only pool BuySelectedBall spends.
    /// </summary>
    private int playerCoinsCount;

    #region UnlockableType

    public enum UnlockableType
    {
        free,
        days,
        holes,
        games,
        adsVideos,
        purchase,
        strikes
    }

    #endregion

    public static Shop Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<Shop>();
            return instance;
        }
    }

    public int CoinsCount
    {
        get { return coinsCount; }
    }

    public int PlayerCoinsCount
    {
        get { return playerCoinsCount; }
    }

    /// <summary>
    /// Unity callback that resets the scroll to the start before the full refresh, so the
    /// indicators light the first position.
    /// </summary>
    public void OnEnable()
    {
        horizontalScroll.value = 0;
        UpdateScrollIndicators();

        OnEnable(true);
    }

    public void OnEnable(bool selectBall)
    {
        var anyNotNotified = false;
        for (int i = 0; i < shopData.items.Length; i++)
        {
            // A missing key defaults to 1, so only items that UnlockBall explicitly flagged with 0
            // count as unseen.
            shopData.items[i].notified = PlayerPrefs.GetInt("ShopItemNotified_" + i, 1) == 1;
            if (!shopData.items[i].notified)
                anyNotNotified = true;
        }

        UpdateNotifyIcons(anyNotNotified);

        var count = 0;
        // Walks shopItems but indexes shopData.items with the same i, so the view array must not
        // be longer than the data array and view i must show item i.
        for (int i = 0; i < shopItems.Length; i++)
        {
            if (shopData.items[i].unlocked)
                count++;

            shopItems[i].Init(shopData.items[i]);
        }

        for (int i = 0; i < progressTexts.Length; i++)
        {
            progressTexts[i].text = count.ToString() + "/" + shopData.items.Length.ToString();
        }

        // The button preview always shows the equipped ball, not the one being browsed.
        onButtonPreview.sprite = shopData.items[selectedBall].preview;

        // Select ends with OnEnable(false), and passing false there keeps this from recursing.
        if (selectBall)
            Select(selectedBall);
    }

    void Awake()
    {
        var items = shopData.items;

        items[0].unlocked = true;

        for (int i = 0; i < items.Length; i++)
        {
            // Free items are always unlocked; every other item reads ShopItemUnlocked_<index> and
            // defaults to locked.
            if (items[i].unlockableType != UnlockableType.free)
                items[i].unlocked = PlayerPrefs.GetInt("ShopItemUnlocked_" + i, 0) == 1;
            else
                items[i].unlocked = true;
        }

        playerCoinsCount = PlayerPrefs.GetInt("Coins", 0);
        selectedBall = PlayerPrefs.GetInt("SelectedBall", 0);
        activeBallIndex = selectedBall;
    }

    private string GetDescription(int shopItemID)
    {
        var items = shopData.items;

        // Fills the template's '#' with the price and appends the current progress. For example, a
        // days item with price 5 and a two-day streak gets the template text plus ' (2/5)'. The
        // result is also stored on the item. Purchase items get an empty string, and free items
        // keep whatever description they already had.
        switch (items[shopItemID].unlockableType)
        {
            case UnlockableType.days:
                items[shopItemID].description = shopData.daysDescription.Replace("#", items[shopItemID].price.ToString()) + " (" + RecordsCounter.dayInARow + "/" + items[shopItemID].price + ")";
                break;

            case UnlockableType.games:
                items[shopItemID].description = shopData.playGamesDescription.Replace("#", items[shopItemID].price.ToString()) + " (" + RecordsCounter.gamesPlayedCount + "/" + items[shopItemID].price + ")";
                break;

            case UnlockableType.holes:
                items[shopItemID].description = shopData.shootHolesDescription.Replace("#", items[shopItemID].price.ToString()) + " (" + RecordsCounter.inHolesCount + "/" + items[shopItemID].price + ")";
                break;

            case UnlockableType.adsVideos:
                items[shopItemID].description = shopData.adsDescription.Replace("#", items[shopItemID].price.ToString()) + " (" + RecordsCounter.adsWatchedCount + "/" + items[shopItemID].price + ")";
                break;

            case UnlockableType.strikes:
                items[shopItemID].description = shopData.strikesDescription.Replace("#", items[shopItemID].price.ToString()) + " (" + RecordsCounter.strikesCount + "/" + items[shopItemID].price + ")";
                break;

            case UnlockableType.purchase:
                items[shopItemID].description = "";
                break;
        }
        return items[shopItemID].description;
    }

    private void UpdateNotifyIcons(bool show)
    {
        for (int i = 0; i < notifyIcons.Length; i++)
        {
            notifyIcons[i].SetActive(show);
        }
    }

    public void Show(bool show)
    {
        mainPanel.SetActive(show);
        OnEnable(true);
    }

    public void Select(int id)
    {
        // Viewing an item clears its badge permanently.
        PlayerPrefs.SetInt("ShopItemNotified_" + id, 1);
        activeBallIndex = id;
        var item = shopData.items[activeBallIndex];
        item.notified = true;
        shopItems[id].UpdateNotification();

        // Locked balls are previewed at lockedAlpha opacity.
        previewImage.color = new Color(previewImage.color.r, previewImage.color.g, previewImage.color.b,
            item.unlocked ? 1 : lockedAlpha);
        previewImage.sprite = item.preview;
        descriptionText.text = item.unlocked ? "" : GetDescription(activeBallIndex);
        priceText.text = item.unlockableType == UnlockableType.purchase ? item.price.ToString() : "";

        if (item.unlocked)
        {
            // The equip event is logged only when the ball actually changes, and ids are sent
            // 1-based.
            if (activeBallIndex != selectedBall)
                FirebaseController.Instance.LogEquip((activeBallIndex + 1).ToString());

            buttonBuy.SetActive(false);
            onButtonPreview.sprite = shopData.items[selectedBall].preview;
            selectedBall = activeBallIndex;
            PlayerPrefs.SetInt("SelectedBall", selectedBall);

            // Relies on shopItems[i].id matching the data index, so that exactly one selection
            // marker lights.
            for (int i = 0; i < shopItems.Length; i++)
            {
                shopItems[i].Select(shopItems[i].id == activeBallIndex);
            }
        }
        else
        {
            // Only purchase items can be bought; other locked items just show their progress
            // description.
            buttonBuy.SetActive(item.unlockableType == UnlockableType.purchase ? true : false);
        }

        OnEnable(false);
    }

    public void UpdateScrollIndicators()
    {
        // Maps the 0..1 scroll value to an indicator. With 4 indicators, 0.5 gives index 2, and
        // 1.0 gives 4, which is clamped to 3.
        var itemIndex = Mathf.Clamp((int)(horizontalScroll.value * selectedIndicators.Length), 0, selectedIndicators.Length - 1);

        for (int i = 0; i < selectedIndicators.Length; i++)
        {
            selectedIndicators[i].SetActive(i == itemIndex);
        }
    }

    public void BuySelectedBall()
    {
        var item = shopData.items[activeBallIndex];

        // Only the saved balance counts, so unsaved run coins cannot pay. If the balance is short,
        // nothing happens.
        if (playerCoinsCount >= item.price)
        {
            playerCoinsCount -= item.price;
            item.unlocked = true;
            PlayerPrefs.SetInt("ShopItemUnlocked_" + activeBallIndex, 1);
            // Select now sees the item as unlocked and equips it. SaveEarnedCoins then persists
            // the reduced balance and merges in the pending run coins.
            Select(activeBallIndex);
            SaveEarnedCoins();
        }
    }

    public void UseNewBall()
    {
        // lastUnlockedId is a shopItems index used here as a data index, so both arrays must share
        // the same order.
        selectedBall = lastUnlockedId;
        PlayerPrefs.SetInt("SelectedBall", selectedBall);

        activeBallIndex = selectedBall;
        FirebaseController.Instance.LogEquip((activeBallIndex + 1).ToString());
    }

    /// <summary>
    /// count is the player's current total for this unlock type. Every still-locked item whose
    /// price threshold it reaches is unlocked; for example, count 15 unlocks a price-10 games item
    /// but not a price-20 one.
    /// </summary>
    public void UnlockBall(UnlockableType ballType, int count)
    {
        var items = shopData.GetItems(ballType);

        for (int i = 0; i < items.Count; i++)
        {
            if (!items[i].unlocked && items[i].price <= count)
            {
                items[i].unlocked = true;
                PlayerPrefs.SetInt("ShopItemUnlocked_" + items[i].id, 1);
                // Flagged as unseen and persisted as 0, which OnEnable(bool) turns into a badge.
                items[i].notified = false;
                PlayerPrefs.SetInt("ShopItemNotified_" + items[i].id, 0);

                for (int j = 0; j < shopItems.Length; j++)
                {
                    if (shopItems[j].id == items[i].id)
                    {
                        shopItems[j].UpdateNotification();
                        // When several items unlock in one call, the panel and lastUnlockedId end
                        // on the last one.
                        openBallPanel.SetActive(true);
                        openBallPreview.sprite = items[i].preview;
                        lastUnlockedId = j;

                        // The shop views are refreshed only when the main menu is present.
                        if (MainMenuManager.Instance != null)
                            OnEnable(false);

                        break;
                    }
                }
            }
        }
    }

    public void AddCoins(int count)
    {
        // Run coins are not saved here. The display shows both pools, using the in-game UI when it
        // exists and the main menu otherwise.
        coinsCount += count;
        if (UiController.Instance != null)
            UiController.Instance.SetCoins(coinsCount + playerCoinsCount);
        else
            MainMenuManager.Instance.SetCoins(coinsCount + playerCoinsCount);
    }

    public void AddPlayerCoins(int count)
    {
        // Written to PlayerPrefs at once; unlike AddCoins, this expects UiController to exist.
        playerCoinsCount += count;
        PlayerPrefs.SetInt("Coins", playerCoinsCount);
        UiController.Instance.SetCoins(playerCoinsCount + coinsCount);
    }

    public void SaveEarnedCoins()
    {
        // Example: a saved 100 plus 15 run coins becomes 115 saved and 0 pending.
        playerCoinsCount += coinsCount;
        PlayerPrefs.SetInt("Coins", playerCoinsCount);
        coinsCount = 0;
        if (UiController.Instance != null)
            UiController.Instance.SetCoins(playerCoinsCount);
        else
            MainMenuManager.Instance.SetCoins(playerCoinsCount);
    }

    public void ResetShopData()
    {
        // Resets only the in-memory flags; the PlayerPrefs keys are left as they are.
        for (int i = 0; i < shopData.items.Length; i++)
        {
            shopData.items[i].unlocked = shopData.items[i].unlockableType == UnlockableType.free ? true : false;
            shopData.items[i].notified = true;
        }
    }

    public Ball GetSelectedBallPrefab()
    {
        return shopData.items[selectedBall].ballPrefab;
    }
}
