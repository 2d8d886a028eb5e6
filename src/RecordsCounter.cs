/*
 * Keeps lifetime play counters and a daily play streak in PlayerPrefs, and passes milestones to
 * Shop as coins and unlock counts. The first instance to wake loads the stored values, checks the
 * streak against today's date and calls DontDestroyOnLoad; a later copy destroys itself. The
 * counters are static, but the static event methods read rewardsData through the instance field,
 * so an instance must have woken before any of them is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RecordsCounter : MonoBehaviour
{
    public RewardsSO rewardsData;

    private DateTime lastDate;

    private static RecordsCounter instance;
    public static RecordsCounter Instance {
        get {
            if (instance == null)
            {
                instance = FindObjectOfType<RecordsCounter>();
            }
            return instance;
        }
    }

    public static int inHolesCount { get; private set; }
    public static int gamesPlayedCount { get; private set; }
    public static int dayInARow { get; private set; }
    public static int strikesCount { get; private set; }
    public static int adsWatchedCount { get; private set; }

    public void Awake()
    {
        // A second copy, for example one in a newly loaded scene, sees the stored instance and
        // removes its own GameObject.
        if (Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Init();
            // Streak rule: if the last play was yesterday, one day is added; if it was earlier,
            // the streak restarts at 1; if it was today, nothing changes. With a last date of the
            // 10th and a streak of 3, opening on the 11th gives 4, and opening on the 13th gives
            // 1.
            if (IsNextDay())
            {
                OnNewDay();
                UpdateLastDate();
            }
            else if (!IsCurrentDay())
            {
                dayInARow = 1;
                PlayerPrefs.SetInt("dayInARow", 1);
                UpdateLastDate();
            }
            DontDestroyOnLoad(this);
        }
    }

    public void OnCoinCollected()
    {
        Shop.Instance.AddCoins(rewardsData.coinValue);
    }

    public static void OnNewDay()
    {
        dayInARow++;
        PlayerPrefs.SetInt("dayInARow",dayInARow);

        Shop.Instance.UnlockBall(Shop.UnlockableType.days, dayInARow);
    }

    public static void OnGamePlayed(bool isWin)
    {
        // A loss changes nothing; only a win pays the reward and raises gamesPlayedCount.
        if (isWin)
        {
            Shop.Instance.AddCoins(instance.rewardsData.levelCompletedReward);
            gamesPlayedCount++;
            PlayerPrefs.SetInt("gamesPlayedCount",gamesPlayedCount);

            Shop.Instance.UnlockBall(Shop.UnlockableType.games, gamesPlayedCount);
        }
    }

    public static void OnBallInPocket() 
    {
        Shop.Instance.AddCoins(instance.rewardsData.ballInPocketReward);
        inHolesCount++;
        PlayerPrefs.SetInt("inHolesCount",inHolesCount);

        Shop.Instance.UnlockBall(Shop.UnlockableType.holes, inHolesCount);
    }

    public static void OnStrike()
    {
        strikesCount++;
        PlayerPrefs.SetInt("strikesCount",strikesCount);

        Shop.Instance.UnlockBall(Shop.UnlockableType.strikes, strikesCount);
    }

    public void Init()
    {
        gamesPlayedCount = PlayerPrefs.GetInt("gamesPlayedCount", 0);
        inHolesCount = PlayerPrefs.GetInt("inHolesCount", 0);
        strikesCount = PlayerPrefs.GetInt("strikesCount", 0);

        int year;
        int month;
        int day;

        var now = DateTime.Now;

        // On first launch today becomes the last date and the streak starts at 1, so the checks in
        // Awake then find the current day and change nothing.
        if (PlayerPrefs.HasKey("lastYear"))
        {
            year = PlayerPrefs.GetInt("lastYear");
            month = PlayerPrefs.GetInt("lastMonth");
            day = PlayerPrefs.GetInt("lastDay");

            // If the streak key is missing, this keeps the current static value.
            dayInARow = PlayerPrefs.GetInt("dayInARow", dayInARow);
        }
        else
        {
            PlayerPrefs.SetInt("lastYear", now.Year);
            PlayerPrefs.SetInt("lastMonth", now.Month);
            PlayerPrefs.SetInt("lastDay", now.Day);

            year = now.Year; month = now.Month; day = now.Day;
            dayInARow = 1;
            PlayerPrefs.SetInt("dayInARow", 1);
        }

        lastDate = new DateTime(year, month, day);
    }

    public bool IsNextDay()
    {
        var now = DateTime.Now;
         
        // Compares calendar dates only, so a play at 23:59 followed by one at 00:01 counts as the
        // next day.
        return lastDate.Date.AddDays(1) == now.Date;
    }
    public bool IsCurrentDay()
    {
        var now = DateTime.Now;

        return lastDate.Year == now.Year && lastDate.Month == now.Month && lastDate.Day == now.Day;
    }
    /// <summary>
    /// Замените дату на сегодняшнюю
    /// </summary>
    public void UpdateLastDate()
    {
        var now = DateTime.Now;
        PlayerPrefs.SetInt("lastYear", now.Year);
        PlayerPrefs.SetInt("lastMonth", now.Month);
        PlayerPrefs.SetInt("lastDay", now.Day);

        lastDate = new DateTime(now.Year, now.Month, now.Day);
    }

    /// <summary>
    /// Clears only these static fields; the PlayerPrefs keys keep their stored values, and Init
    /// reloads from them.
    /// </summary>
    public static void Reset()
    {
        inHolesCount = 0;
        gamesPlayedCount = 0;
        dayInARow = 0;
    }
}
