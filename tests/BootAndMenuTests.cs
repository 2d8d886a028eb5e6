/*
 * Drives the game through the Play harness from launch to the main menu and into a level, checking
 * the consent screen, privacy settings, remote tuning, menu numbers, saved records, settings,
 * sounds, cheats and the SDK wrappers. Most tests begin with Play.Launch, Play.ToMenu or
 * Play.ToLevel and then feed Play.Do commands such as clicks and waits. Its printed log lines
 * ("ads:", "analytics:", "sound:", "open url:") and screen lines ("text Name: value", "button
 * Name", "toggle Name: on") are searched with Contains or counted with Count. A relaunch with
 * keepProgress: true is how tests check what survives a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BootAndMenuTests
{
    /// <summary>
    /// Remote config that turns on the cheat buttons (DeleteSaves and the Level_N picks);
    /// CheatsOnlyWithRemoteFlag shows that they are absent without it.
    /// </summary>
    const string Cheats = "{\"cheatsAllBuilds\": true}";

    /// <summary>
    /// Counts the lines of a screen or log dump that begin with part, so "toggle" counts toggles
    /// and "sound: coinCollected" counts plays; a mention in the middle of a line is not counted.
    /// </summary>
    static int Count(string text, string part)
    {
        return text.Split('\n').Count(line => line.StartsWith(part));
    }

    /// <summary>
    /// Shortcut to a level prefab's GameControllerSO, where the remote strike-force values land
    /// once loading is done.
    /// </summary>
    static GameControllerSO Tuning(int level)
    {
        return Assets.LevelsManagerPrefab.levels[level].gameController.settins;
    }

    [Fact]
    public void ConsentOnFirstLaunch()
    {
        Play.Launch();
        string screen = Play.Screen();
        Assert.Contains("text GdprText: Welcome to Mini Golf! We use your data", screen);
        Assert.Contains("button Accept", screen);
        Assert.Contains("button Settings", screen);

        // Accepting stores GDPR_CONFIRMED as 1 and within 0.1 s starts the ads, Facebook and
        // analytics wrappers; the consent text is gone a second later and scene 1, the menu, is
        // loaded about 3.6 s after the click.
        string printed = Play.Do("click Accept", "wait 0.1");
        Assert.Equal(1, PlayerPrefs.GetInt("GDPR_CONFIRMED"));
        Assert.Contains("ads: initialized", printed);
        Assert.Contains("facebook: activate app", printed);
        Assert.Contains("analytics: GDPRAccept", printed);
        Assert.DoesNotContain("GdprText", Play.Do("wait 1", "screen"));
        Play.Do("wait 2.5");
        Assert.Equal(1, Engine.LoadedScene);
    }

    [Fact]
    public void Rule_SecondLaunchGoesPastConsentToLoading()
    {
        // ToMenu has already given consent, so the kept-progress relaunch shows the Logo at once
        // and loads the menu within 3.2 s without a second GDPRAccept.
        Play.ToMenu();
        Play.Launch(keepProgress: true);
        Assert.DoesNotContain("GdprText", Play.Screen());
        Assert.True(Play.Shown("Logo"));
        string printed = Play.Do("wait 3.2");
        Assert.Equal(1, Engine.LoadedScene);
        Assert.Contains("analytics: PreloaderComplete", printed);
        Assert.DoesNotContain("GDPRAccept", printed);
    }

    [Fact]
    public void PrivacySettings()
    {
        Play.Launch();
        // Settings opened before accepting replaces the consent text with the privacy panel; only
        // the first two descriptions carry toggles and the other three are plain text, hence two
        // toggles among five descriptions.
        string screen = Play.Do("click Settings", "wait 1", "screen");
        Assert.DoesNotContain("GdprText", screen);
        Assert.Contains("text PrivacyText: Privacy settings: choose what the game may use.", screen);
        Assert.Contains("toggle Toggle: on\ntext Description: Personalised content\ntoggle Toggle: on\ntext Description: Personalised ads\n"
            + "text Description: Saving your progress on this device\ntext Description: Anonymous statistics of how the game is played\n"
            + "text Description: Sharing with social networks you connect\ntext AfterTips: You can change these choices", screen);
        Assert.Equal(2, Count(screen, "toggle"));
        OnenableKostyl kostyl = Engine.Active<OnenableKostyl>().Single();
        // OnenableKostyl sizes its container to hold the grid and the text with yOffset to spare,
        // e.g. a grid 300 high, text 100 and yOffset 20 must give a container 420 high.
        Assert.Equal(kostyl.grid.sizeDelta.y + kostyl.text.sizeDelta.y + kostyl.yOffset, kostyl.container.sizeDelta.y);

        // Save goes back to the consent screen without consenting: GDPR_CONFIRMED reads 0 and
        // reopening Settings shows the same five descriptions.
        screen = Play.Do("click Save", "wait 1", "screen");
        Assert.Contains("text GdprText: Welcome", screen);
        Assert.DoesNotContain("PrivacyText", screen);
        Assert.Equal(0, PlayerPrefs.GetInt("GDPR_CONFIRMED"));
        Assert.Equal(5, Count(Play.Do("click Settings", "wait 1", "screen"), "text Description"));
    }

    [Fact]
    public void Rule_PrivacyTogglesSavedAsKeyOptin()
    {
        Play.Launch();
        // Toggle 1 (personalised content) is clicked once and Toggle 2 (ads) twice, so content
        // ends off and ads on; the later Accept must leave those stored choices as they are.
        Play.Do("click Settings", "wait 1", "click Toggle 1", "click Toggle 2", "click Toggle 2", "click Save", "wait 1", "click Accept", "wait 4");
        Assert.Equal(0, PlayerPrefs.GetInt("privacytext_content_OPTIN"));
        // The default 5 can never equal a stored 0 or 1, so a missing key fails this check.
        Assert.Equal(1, PlayerPrefs.GetInt("privacytext_ads_OPTIN", 5));

        // After a relaunch the saved choices are read back into the toggles: content off, ads on.
        Play.Launch(keepProgress: true);
        string screen = Play.Do("wait 4", "click SettingsButton", "click PrivacySettings", "wait 1", "screen");
        Assert.Contains("toggle Toggle: off\ntext Description: Personalised content\ntoggle Toggle: on\ntext Description: Personalised ads\n", screen);
    }

    [Theory]
    [InlineData(false, "http://www.gamestudio.example/terms-of-use/", "http://www.gamestudio.example/mobile-apps-privacy-policy/")]
    [InlineData(true, "https://terms.example/v2", "https://policy.example/v2")]
    public void PrivacyPolicyAndTerms(bool resource, string terms, string policy)
    {
        // Without this Resources file the built-in terms and policy addresses are opened; with it,
        // the addresses in its JSON win. The finally block deletes the file so later tests see the
        // defaults again, and File.Delete does nothing when the file is absent.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "privacyUrls.txt");
        try
        {
            if (resource) File.WriteAllText(file, "{\"PrivacyPolicyUrl\": \"" + policy + "\", \"TermsOfUseUrl\": \"" + terms + "\"}");
            Play.ToMenu();
            string printed = Play.Do("click SettingsButton", "click Terms", "click Policy");
            Assert.Contains("open url: " + terms + "\nopen url: " + policy + "\n", printed);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void LoadingWithRemoteTuning()
    {
        // Each key names a tuning value and its level: minStrikeForceLevel_0 and
        // maxStrikeForceLevel_0 go to level 0's GameControllerSO, strikesCountLevel_1_sublevel_0
        // to sublevel 0 of level 1, and gravityMoon_1 to the ball gravity of levels[3].
        Play.Launch(remoteConfig: "{\"minStrikeForceLevel_0\": 3, \"maxStrikeForceLevel_0\": 12, \"strikesCountLevel_1_sublevel_0\": 7, \"gravityMoon_1\": 0.3}");
        // The Logo appears only after Accept; loading then ends between 2.9 and 3.1 s later, when
        // scene 1 replaces scene 0 and the remote values are already in the prefabs.
        Assert.False(Play.Shown("Logo"));
        Play.Do("click Accept", "wait 2.9");
        Assert.True(Play.Shown("Logo"));
        Assert.Equal(0, Engine.LoadedScene);
        Play.Do("wait 0.2");
        Assert.Equal(1, Engine.LoadedScene);
        Assert.Equal(3f, Tuning(0).minForce);
        Assert.Equal(12f, Tuning(0).maxForce);
        Assert.Equal(7, Assets.LevelsManagerPrefab.levels[1].subLevels[0].strikesCount);
        Assert.Equal(0.3f, Assets.LevelsManagerPrefab.levels[3].ballSettings.customGravity);
    }

    [Theory]
    [InlineData(null, 10f)]
    [InlineData("{\"maxStrikeForceLevel_0\": 12", 10f)]
    [InlineData("{\"maxStrikeForceLevel_0\": 12}", 12f)]
    public void Rule_RemoteValuesWinOverPrefabDefaults(string remote, float maxForce)
    {
        // With no config, or with one that does not parse (the second row lacks its closing
        // brace), maxForce keeps the prefab's 10; a valid 12 replaces it. Keys absent from the
        // config keep their prefab values either way, and GetConfigData lists every key as a "name
        // : value" line, e.g. "strikesCountLevel_0_sublevel_1 : 4".
        Play.Launch(remoteConfig: remote);
        LoadingManager loading = UnityEngine.Object.FindObjectOfType<LoadingManager>();
        Play.Do("click Accept", "wait 3.2");
        Assert.Equal(1, Engine.LoadedScene);
        Assert.Equal(maxForce, Tuning(0).maxForce);
        Assert.Equal(2f, Tuning(0).minForce);
        Assert.Equal(1.3f, Tuning(0).maxForceMultiplayer);
        Assert.Equal(3, Assets.LevelsManagerPrefab.levels[0].subLevels[0].strikesCount);
        Assert.Equal(0.15f, Assets.LevelsManagerPrefab.levels[3].ballSettings.customGravity);
        string config = loading.GetConfigData();
        Assert.Contains("maxStrikeForceLevel_0 : " + maxForce + "\n", config);
        Assert.Contains("strikesCountLevel_0_sublevel_1 : 4\n", config);
        Assert.Contains("gravityMoon_1 : 0.15\n", config);
    }

    [Theory]
    [InlineData(2, 3, "3", "4")]
    [InlineData(5, -1, "6", "∞")]
    public void MainMenu(int current, int next, string currentShown, string nextShown)
    {
        // CurrentLevel and NextLevel are stored counting from 0, so 2 and 3 show as "3" and "4",
        // and NextLevel -1 shows "∞". They are set after launch but before Accept, so the menu
        // reads them when it opens.
        Play.Launch();
        PlayerPrefs.SetInt("CurrentLevel", current);
        PlayerPrefs.SetInt("NextLevel", next);
        PlayerPrefs.SetInt("Coins", 37);
        string screen = Play.Do("click Accept", "wait 4", "screen");
        Assert.Contains("text CurrentLevel: " + currentShown + "\ntext NextLevel: " + nextShown + "\ntext Coins: 37\n", screen);
        // Play loads scene 2, the level scene.
        Play.Do("click Play", "wait 0.1");
        Assert.Equal(2, Engine.LoadedScene);
    }

    [Fact]
    public void RecordsAndDayStreak()
    {
        // Both strikes of 300 sink the ball, the first ending sublevel 0 and the second the level,
        // so the counters end at two strikes, two holes, one game and a one-day streak dated
        // today.
        Play.ToLevel(0);
        Play.Strike(0, 300);
        Play.WaitFor(() => LevelsManager.LoadedLevel.currentSubLevel == 1 && Ball.ActiveBall.State == Ball.BallState.idle, 20);
        Play.Do("wait 0.5");
        Play.Strike(0, 300);
        Play.WaitFor(() => RecordsCounter.gamesPlayedCount == 1, 20);
        Assert.Equal(2, PlayerPrefs.GetInt("strikesCount"));
        Assert.Equal(2, PlayerPrefs.GetInt("inHolesCount"));
        Assert.Equal(1, PlayerPrefs.GetInt("gamesPlayedCount"));
        Assert.Equal(1, PlayerPrefs.GetInt("dayInARow"));
        Assert.Equal(DateTime.Today, new DateTime(PlayerPrefs.GetInt("lastYear"), PlayerPrefs.GetInt("lastMonth"), PlayerPrefs.GetInt("lastDay")));

        // A kept-progress relaunch must read the same four values back into RecordsCounter's
        // static fields.
        Play.Launch(keepProgress: true);
        Play.Do("wait 4");
        Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { RecordsCounter.strikesCount, RecordsCounter.inHolesCount, RecordsCounter.gamesPlayedCount, RecordsCounter.dayInARow });
    }

    [Theory]
    [InlineData(0, 4)]
    [InlineData(1, 5)]
    [InlineData(2, 1)]
    [InlineData(40, 1)]
    public void Rule_DayStreakGrowsNextDayAndRestartsAfterGap(int daysAgo, int streak)
    {
        // The last play day is moved daysAgo back with a streak of 4 before relaunching: the same
        // day keeps 4, yesterday makes 5, and a gap of 2 or 40 days restarts at 1; in every row
        // the stored day becomes today's.
        Play.ToMenu();
        DateTime last = DateTime.Today.AddDays(-daysAgo);
        PlayerPrefs.SetInt("lastYear", last.Year);
        PlayerPrefs.SetInt("lastMonth", last.Month);
        PlayerPrefs.SetInt("lastDay", last.Day);
        PlayerPrefs.SetInt("dayInARow", 4);
        Play.Launch(keepProgress: true);
        Play.Do("wait 4");
        Assert.Equal(streak, RecordsCounter.dayInARow);
        Assert.Equal(streak, PlayerPrefs.GetInt("dayInARow"));
        Assert.Equal(DateTime.Today.Day, PlayerPrefs.GetInt("lastDay"));
    }

    [Fact]
    public void SettingsPanel()
    {
        Play.ToMenu();
        string screen = Play.Do("click SettingsButton", "screen");
        // The settings panel shows the advertising id as User ID and
        // SystemInfo.deviceUniqueIdentifier as Device ID.
        Assert.NotNull(GdprWindowController.AdvertisingId);
        Assert.Contains("text UserId: User ID: " + GdprWindowController.AdvertisingId + "\n", screen);
        Assert.Contains("text DeviceId: Device ID: " + SystemInfo.deviceUniqueIdentifier + "\n", screen);
        Assert.True(Play.Shown("SoundOn") && Play.Shown("MusicOn"));

        // Sound and Music are switches: one click mutes (SoundsVolume 0, and the looping music
        // source at volume 0) and hides the On icon, and a second click of Sound gives volume 1
        // back.
        Play.Do("click Sound", "click Music");
        Assert.False(Play.Shown("SoundOn") || Play.Shown("MusicOn"));
        Assert.Equal(0f, SoundsManager.SoundsVolume);
        Assert.Equal(0f, Engine.Active<AudioSource>().Single(a => a.loop).volume);
        Play.Do("click Sound");
        Assert.True(Play.Shown("SoundOn"));
        Assert.Equal(1f, SoundsManager.SoundsVolume);

        // Privacy settings also open from the settings panel; Save returns there and CloseSettings
        // hides the whole panel.
        Assert.Contains("toggle Toggle: on", Play.Do("click PrivacySettings", "wait 1", "screen"));
        Assert.DoesNotContain("UserId", Play.Do("click Save", "click CloseSettings", "wait 1", "screen"));
    }

    [Fact]
    public void Sounds()
    {
        Play.ToLevel(0);
        // A strike of 300 in level 1 plays strike, picks up a coin, sinks the ball and moves on to
        // sublevel 2 within 8 s, each sound at full volume 1.
        string printed = Play.Strike(0, 300) + Play.Do("wait 8");
        foreach (string sound in new[] { "strike", "coinCollected", "ballInPocket", "nextSublevel" })
        {
            Assert.Contains("sound: " + sound + " (volume 1)", printed);
        }
    }

    [Fact]
    public void Rule_SoundsPlayAtSoundVolumeAtMostMaxActive()
    {
        Play.ToMenu();
        // Asks for three coin sounds in one queued step, then lets 0.2 s pass and returns the log.
        Func<string> three = () =>
        {
            Engine.Queue(() =>
            {
                for (int i = 0; i < 3; i++) SoundsManager.Instance.PlaySoundType(SoundType.coinCollected);
            });
            return Play.Do("wait 0.2");
        };
        // At volume 0.5 only two of the three play; asked again at once, none play while those two
        // last, and after 0.2 s more two play again. With Sound switched off in settings nothing
        // plays.
        SoundsManager.SoundsVolume = 0.5f;
        Assert.Equal(2, Count(three(), "sound: coinCollected (volume 0.5)"));
        Assert.Equal(0, Count(three(), "sound:"));
        Play.Do("wait 0.2");
        Assert.Equal(2, Count(three(), "sound: coinCollected"));
        Play.Do("wait 1", "click SettingsButton", "click Sound");
        Assert.Equal(0, Count(three(), "sound:"));
    }

    [Fact]
    public void CheatsOnlyWithRemoteFlag_DeleteSavesAndJumpToLevel()
    {
        Play.ToMenu();
        // Without cheatsAllBuilds neither DeleteSaves nor the Level_N buttons appear.
        Assert.DoesNotContain("DeleteSaves", Play.Screen());
        Assert.DoesNotContain("Level_1", Play.Do("click Play", "wait 1", "screen"));

        Play.Launch(remoteConfig: Cheats);
        PlayerPrefs.SetInt("CurrentLevel", 2);
        PlayerPrefs.SetInt("Coins", 50);
        Assert.Contains("text CurrentLevel: 3", Play.Do("click Accept", "wait 4", "screen"));
        // DeleteSaves clears coins, levels and even GDPR_CONFIRMED, so the menu shows level 1,
        // next 2 and 0 coins.
        string screen = Play.Do("click DeleteSaves", "wait 0.1", "screen");
        Assert.Contains("text CurrentLevel: 1\ntext NextLevel: 2\ntext Coins: 0\n", screen);
        Assert.False(PlayerPrefs.HasKey("GDPR_CONFIRMED"));

        // Level_6 jumps straight to the sixth level (WaterMill_1) and stores it as CurrentLevel 5
        // with NextLevel -1, as it is the last.
        Play.Do("click Play", "wait 1", "click Level_6", "wait 1");
        Assert.Equal(2, Engine.LoadedScene);
        Assert.StartsWith("WaterMill_1", LevelsManager.LoadedLevel.name);
        Assert.Equal(5, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal(-1, PlayerPrefs.GetInt("NextLevel"));
    }

    [Fact]
    public void SdkWrappers()
    {
        Play.Launch();
        // Before consent, pause and resume print nothing from the Facebook wrapper; after it, only
        // resume sends activate app again.
        Assert.DoesNotContain("facebook", Play.Do("pause", "resume"));
        string printed = Play.Do("click Accept", "wait 4");
        // On Accept the three SDK lines come in this order, the ads wrapper reporting
        // unexpected_platform here.
        Assert.Contains("ads: initialized unexpected_platform\nfacebook: activate app\nanalytics: GDPRAccept\n", printed);
        Assert.Contains("analytics: PreloaderComplete", printed);
        Assert.DoesNotContain("facebook", Play.Do("pause"));
        Assert.Contains("facebook: activate app", Play.Do("resume"));
        Assert.Contains("analytics: levelStart level=1", Play.Do("click Play", "wait 0.5"));
    }

    [Theory]
    [InlineData(false, 0)]
    [InlineData(true, 1)]
    public void Rule_OptChoiceBeforeAnalyticsReadyAppliedOnceReady(bool thenOptIn, int optIn)
    {
        // The choice is made before Accept, while analytics is not ready: nothing is stored yet,
        // but after loading the last choice is stored as 0 or 1 (the default 5 means no key), and
        // events are sent only after an opt-in.
        Play.Launch();
        FirebaseController.Instance.OptOut();
        if (thenOptIn) FirebaseController.Instance.OptIn();
        Assert.False(PlayerPrefs.HasKey("FirebaseController_OPTIN"));
        string printed = Play.Do("click Accept", "wait 4");
        Assert.Equal(optIn, PlayerPrefs.GetInt("FirebaseController_OPTIN", 5));
        Assert.Equal(thenOptIn, printed.Contains("analytics: PreloaderComplete"));
        Assert.Equal(thenOptIn, Play.Do("click Play", "wait 0.5").Contains("analytics: levelStart"));
    }

    [Fact]
    public void SmallPartsInBootAndMenu()
    {
        Play.Launch();
        string screen = Play.Screen();
        // The consent buttons carry the labels Accept and Settings.
        Assert.Contains("text AcceptLabel: Accept\n", screen);
        Assert.Contains("text SettingsLabel: Settings\n", screen);

        screen = Play.Do("click Accept", "wait 4", "click SettingsButton", "screen");
        // No ResolutionChanger exists and no Resolution control is in the settings panel; the back
        // command closes both settings and the shop.
        Assert.Null(UnityEngine.Object.FindObjectOfType<ResolutionChanger>());
        Assert.DoesNotContain("Resolution", screen);
        Assert.Contains("UserId", screen);
        Assert.DoesNotContain("UserId", Play.Do("back", "screen"));
        Assert.DoesNotContain("CloseShop", Play.Do("click ShopButton", "back", "screen"));
    }

    [Fact]
    public void SmallPartsInLevel()
    {
        // Level 1 with the cheat flag on; its screen carries a BallStatsText line with the ball's
        // state.
        Ball ball = Play.ToLevel(0, Cheats);
        Camera camera = Camera.main;
        Transform[] spawns = LevelsManager.LoadedLevel.subLevels[0].coinsSpawns;
        Coin[] coins = Engine.Active<Coin>().ToArray();
        // The two coins stand at two different spawns of sublevel 0 and their models face the
        // camera within 1 degree.
        Assert.Equal(2, coins.Select(c => c.transform.position).Distinct().Count());
        Assert.All(coins, c => Assert.Contains(spawns, s => s.position == c.transform.position));
        Assert.All(coins, c => Assert.True(Vector3.Angle(c.modelTransform.forward, camera.transform.position - c.modelTransform.position) < 1));
        // RandomArray(2) over { 0, 1, 2 } must pick 0 at least once in 50 draws, so the first
        // element is not left out.
        Assert.Contains(0, Enumerable.Range(0, 50).SelectMany(_ => new[] { 0, 1, 2 }.RandomArray(2)));
        Assert.Contains("text BallStatsText: state: / idle /", Play.Screen());

        Play.Strike(0, 300);
        Play.Do("wait 0.3");
        Assert.Equal(Ball.BallState.moving, ball.State);
        Assert.Contains("text BallStatsText: state: / moving /", Play.Screen());
        // While the ball moves, ColliderHelper follows it to within 0.25.
        Follow helper = Engine.Active<Follow>().Single(f => f.name == "ColliderHelper");
        Assert.True(ball.transform.position.z > -3);
        Assert.True(Vector3.Distance(ball.transform.position, helper.transform.position) < 0.25f);

        // angularDragSlowingSpeed is copied by neither SetBall nor SaveBall in the game's code.
        FieldInfo[] fields = typeof(BallSettingsSO).GetFields().Where(f => f.Name != "angularDragSlowingSpeed")
            .Select(f => typeof(Ball).GetField(f.Name)).Where(f => f != null).ToArray();
        // Test value for a field: the float itself, a Vector3 with all three parts x, or else a
        // one-entry array "Tag" + x, as any other field is taken to hold a string array.
        Func<FieldInfo, float, object> value = (f, x) => f.FieldType == typeof(float) ? x : f.FieldType == typeof(Vector3) ? (object)(Vector3.one * x) : new[] { "Tag" + x };
        Action<float> setBall = x =>
        {
            foreach (FieldInfo field in fields) field.SetValue(ball, value(field, x));
            ball.rb.drag = ball.rb.angularDrag = ball.rb.mass = x;
            ball.rb.useGravity = x > 10;
        };
        // SaveBall stores the 42.5 setup, setting 7 overwrites the ball, and SetBall must bring
        // back every matching field and the rigidbody's drag, angular drag, mass and useGravity
        // (true, as 42.5 > 10).
        BallSettingsSO saved = ScriptableObject.CreateInstance<BallSettingsSO>();
        setBall(42.5f);
        saved.SaveBall(ball);
        setBall(7);
        saved.SetBall(ball);
        Assert.All(fields, f => Assert.Equal(value(f, 42.5f), f.GetValue(ball)));
        Assert.Equal(new object[] { 42.5f, 42.5f, 42.5f, true }, new object[] { ball.rb.drag, ball.rb.angularDrag, ball.rb.mass, ball.rb.useGravity });
    }
}
