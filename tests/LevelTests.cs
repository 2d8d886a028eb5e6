/*
 * Plays levels through the Play harness and the touch stub, checking the opening, aiming and
 * striking, ball physics and death, camera shifts near the screen edge, pockets and sublevels,
 * winning and losing, coins, the shop and the tutorial. Most tests enter a level with
 * Play.ToLevel, some with a remote config that changes strikes. They then drive it with
 * Play.Strike, Touch drags or raw Input.SetTouch frames, and wait with Rest, Until or
 * Play.WaitFor. Assertions read live objects such as Ball.ActiveBall, LevelsManager and
 * Camera.main, what is shown, the printed log and PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
    // Weaker strikes (remote config) let a full drag stop the ball in the bush near the left edge.
    const string WeakStrikes = "{\"maxStrikeForceLevel_0\": 4, \"maxForceMultiplayer\": 1}";
    /// <summary>
    /// Gives sublevel 0 of level 1 a single strike, so resting after it without sinking the ball
    /// fails the level.
    /// </summary>
    const string OneStrike = "{\"strikesCountLevel_0_sublevel_0\": 1}";

    /// <summary>
    /// Strikes left are shown as active objects named Strike.
    /// </summary>
    static int StrikesShown()
    {
        return Engine.Active<Transform>().Count(t => t.name == "Strike");
    }

    /// <summary>
    /// Steps time in waits of 0.0167 s, about one frame at 60 fps, for up to seconds × 60 steps or
    /// until condition holds, collecting the log; e.g. Until(c, 15) allows 900 steps. If condition
    /// still fails, the assert fails the test, naming the time waited.
    /// </summary>
    static string Until(System.Func<bool> condition, float seconds)
    {
        string printed = "";
        for (int i = 0; i < seconds * 60 && !condition(); i++)
        {
            printed += Play.Do("wait 0.0167");
        }
        Assert.True(condition(), "waited " + seconds + " s");
        return printed;
    }

    /// <summary>
    /// Waits, by default up to 15 s, for the active ball to be idle, then 0.1 s more, and returns
    /// the log.
    /// </summary>
    static string Rest(float seconds = 15)
    {
        return Until(() => Ball.ActiveBall != null && Ball.ActiveBall.State == Ball.BallState.idle, seconds) + Play.Do("wait 0.1");
    }

    /// <summary>
    /// Invariant formatting keeps decimal points as dots, so the drag command parses the same under
    /// any culture.
    /// </summary>
    static string Touch(Vector2 from, Vector2 to)
    {
        return Play.Do(System.FormattableString.Invariant($"drag {from.x} {from.y} {to.x} {to.y}"));
    }

    [Fact]
    public void LevelStartLoadsSavedLevelThenStartsSublevel1()
    {
        Play.Launch();
        // NextLevel 3 and SelectedBall 3 are saved before entering the scene of level index 2,
        // which shows as level 3 with next 4.
        PlayerPrefs.SetInt("NextLevel", 3);
        PlayerPrefs.SetInt("SelectedBall", 3);
        string printed = Play.ToLevelScene(2);
        Level level = LevelsManager.LoadedLevel;
        Level prefab = LevelsManager.Instance.levels[2];
        Assert.Equal("Medieval_1(Clone)", level.name);
        // The level applies its prefab's ambient and light colours, preloads its Props_ object and
        // spawns the selected ball 3, hidden while the opening acts.
        Assert.Equal(prefab.ambientColor, RenderSettings.ambientLight);
        Assert.Equal(prefab.directionalLightColor, LevelsManager.Instance.directionalLight.color);
        Assert.Equal("Props_Medieval_1(Clone)", LoadingManager.preloadedLevelStuff.name);
        Assert.Equal(3, Ball.ActiveBall.prefabId);
        Assert.False(Ball.ActiveBall.gameObject.activeSelf);
        Assert.True(Play.Shown("Hole_black") && !Play.Shown("Hole_yellow"));
        string screen = Play.Screen();
        Assert.Contains("text CurrentLevel: 3", screen);
        Assert.Contains("text NextLevel: 4", screen);
        Assert.Contains("text Coins: 0", screen);
        Assert.False(Play.Shown("Strikes"));
        Assert.Contains("analytics: levelStart level=3", printed);
        Assert.Equal(Opening.OpeningState.acting, level.opening.State);

        // After the opening, which may take long, hence 30 s, sublevel 1 starts: ball, pocket and
        // camera at its anchors (the ball checked on X and Z only), 3 strikes, two coins at its
        // spawns and the Pointer shown.
        printed = Rest(30);
        Assert.Contains("analytics: Level_3_1_Start", printed);
        Level.SubLevel first = level.subLevels[0];
        Assert.Equal(first.ballStartPosition.position.XZ(), Ball.ActiveBall.transform.position.XZ());
        Assert.Equal(first.pocketPosition.position, LevelsManager.Instance.pocket.transform.position);
        Assert.Equal(first.cameraPositon.position, Camera.main.transform.position);
        Assert.Equal(3, StrikesShown());
        Assert.True(Play.Shown("Sublevel_1") && !Play.Shown("Sublevel_2"));
        Coin[] coins = Engine.Active<Coin>().ToArray();
        Assert.Equal(2, coins.Length);
        Assert.All(coins, c => Assert.Contains(first.coinsSpawns, s => s.position == c.transform.position));
        Assert.True(Play.Shown("Pointer"));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    public void OpeningPlaysThroughToSublevel1(int index)
    {
        Play.Launch();
        Play.ToLevelScene(index);
        Level level = LevelsManager.LoadedLevel;
        // Each of the six openings must last over 1 s, end within 40 s and leave the camera
        // parented to sublevel 0's cameraPositon.
        float start = Time.time;
        Assert.NotEqual(Opening.OpeningState.ended, level.opening.State);
        Assert.NotEqual(level.subLevels[0].cameraPositon.position, Camera.main.transform.position);
        Play.WaitFor(() => level.opening.State == Opening.OpeningState.ended, 40);
        Assert.True(Time.time - start > 1);
        Rest(5);
        Assert.Equal(level.subLevels[0].cameraPositon.position, Camera.main.transform.position);
        Assert.Same(level.subLevels[0].cameraPositon, Camera.main.transform.parent);
        if (level.opening is WaterMillOpening mill)
        {
            // A replay starts from the reset state, the scaled objects back at zero.
            mill.ResetState(null);
            Assert.All(mill.scalersController.items, s => Assert.Equal(Vector3.zero, s.transform.localScale));
        }
    }

    [Fact]
    public void DragFromBallAimsAndStrikes_DragToEdgeIsCancelled()
    {
        // A drag from the ball to x 60, near the left edge, is cancelled: no strike and no Arrow.
        Ball ball = Play.ToLevel(0);
        Vector2 at = Play.BallOnScreen();
        Assert.DoesNotContain("sound: strike", Touch(at, new Vector2(60, at.y)));
        Assert.Equal(Ball.BallState.idle, ball.State);
        Assert.False(Play.Shown("Arrow"));

        Input.SetTouch(at, TouchPhase.Began);
        Engine.Frame();
        // Six moves of 50 px pull 300 px below the ball; the force fill is 300 / (0.33 × 1080) ≈
        // 0.842, which lights 4 of the 5 Fill_ images.
        for (int i = 1; i <= 6; i++)
        {
            Input.SetTouch(at - new Vector2(0, 50 * i), TouchPhase.Moved);
            Engine.Frame();
        }
        Assert.True(Play.Shown("Arrow"));
        Assert.Equal(300 / (1080 * 0.33f), UiController.Instance.forceFillImage.fillAmount, 3);
        Assert.Equal(4, Enumerable.Range(1, 5).Count(i => Play.Shown("Fill_" + i)));
        // Releasing strikes straight away from the drag: velocity along +z with no sideways part,
        // one of the three strikes used and the strikesCount record at 1.
        Input.SetTouch(at - new Vector2(0, 300), TouchPhase.Ended);
        string printed = Play.Do("wait 0.1");
        Assert.Contains("sound: strike", printed);
        Assert.Equal(Ball.BallState.moving, ball.State);
        Assert.True(ball.rb.velocity.z > 0 && Mathf.Abs(ball.rb.velocity.x) < 0.01f);
        Assert.False(Play.Shown("Arrow"));
        Assert.Equal(2, StrikesShown());
        Assert.Equal(1, PlayerPrefs.GetInt("strikesCount"));
    }

    [Theory]
    [InlineData(0, 130, false, 0, 1)]
    [InlineData(0, 400, true, 0, 1)]
    [InlineData(400, 0, true, -1, 0)]
    [InlineData(0, -130, false, 0, -1)]
    public void StrikeForceClampedAndOppositeToDrag(float dx, float dy, bool max, float x, float z)
    {
        // minStrikeForceLevel_0 of 6 raises the floor; the cap 13 is the prefab maxForce 10 times
        // maxForceMultiplayer 1.3. Drags of 130 give 6, drags of 400 give 13, and the velocity
        // runs within 1° of (x, 0, z): a drag of (400, 0) gives -x, one of (0, -130) gives -z.
        Ball ball = Play.ToLevel(0, "{\"minStrikeForceLevel_0\": 6}");
        GameController gc = GameController.ActiveGameController;
        Play.Strike(dx, dy);
        Assert.Equal(max ? 13 : 6, gc.strikeForce);
        Assert.True(Vector3.Angle(new Vector3(x, 0, z), ball.rb.velocity) < 1);
    }

    [Fact]
    public void StrikesRunOut_RestingLoses_DragLosesWithoutStriking()
    {
        Play.ToLevel(0, OneStrike);
        // With one strike, resting after it fails the level (attempt 1) and offers the
        // RevivePanel; a drag while that is open strikes nothing but fails again (attempt 2) and
        // shows the LosePanel instead.
        string printed = Play.Strike(0, 140) + Rest();
        Assert.Contains("analytics: levelFailed level=1 attempts_count=1", printed);
        Assert.True(Play.Shown("RevivePanel"));
        printed = Play.Strike(0, 140);
        Assert.DoesNotContain("sound: strike", printed);
        Assert.Contains("analytics: levelFailed level=1 attempts_count=2", printed);
        Assert.True(Play.Shown("LosePanel") && !Play.Shown("RevivePanel"));
    }

    [Fact]
    public void BallRollsWithGrowingDrag_GeyserThrowsIt_ThenRests()
    {
        Ball ball = Play.ToLevel(0);
        Assert.Equal(Ball.BallState.idle, ball.State);
        // A strike of (-220, 125) sends the ball toward the geyser: its drag grows while it rolls,
        // the geyser throws it up at a y velocity above 1, and once it rests drag and velocity are
        // zero and no death is counted.
        Play.Strike(-220, 125);
        Assert.Equal(Ball.BallState.moving, ball.State);
        Assert.False(Play.Shown("Pointer"));
        Play.Do("wait 0.2");
        float drag = ball.rb.drag;
        Play.Do("wait 0.2");
        Assert.True(drag > 0 && ball.rb.drag > drag);
        Play.WaitFor(() => ball.rb.velocity.y > 1, 3);
        Rest();
        Assert.Equal(0, ball.rb.drag);
        Assert.Equal(Vector3.zero, ball.rb.velocity);
        Assert.Equal(0, PlayerPrefs.GetInt("DeathCount_1"));
    }

    [Theory]
    [InlineData(0.25f, 0.9f, 1.1f)]
    [InlineData(3, 1.5f, 2.2f)]
    public void BallRestsAfterASecondSlowOnTheGround(float height, float stillMoving, float resting)
    {
        // The ball is left still at height: from 0.25 it is still moving at 0.9 s and idle by 1.1
        // s; from 3 it falls first, so it is moving at 1.5 s and idle by 2.2 s. Resting freezes
        // the rigidbody and shows the Pointer.
        Ball ball = Play.ToLevel(0);
        Play.Strike(0, 130);
        ball.transform.position = new Vector3(0, height, -5);
        ball.rb.velocity = Vector3.zero;
        Play.Do("wait " + stillMoving);
        Assert.Equal(Ball.BallState.moving, ball.State);
        Assert.False(Play.Shown("Pointer"));
        Play.Do("wait " + (resting - stillMoving));
        Assert.Equal(Ball.BallState.idle, ball.State);
        Assert.Equal(RigidbodyConstraints.FreezeAll, ball.rb.constraints);
        Assert.True(Play.Shown("Pointer"));
    }

    [Theory]
    [InlineData("destroy tag", 0, 0, 0.25f, 8, 0, 0, 3, 0, 0.5f)]
    [InlineData("kill tag", 0, -6.5f, 0.25f, -5, -3, 0, 0, 0, 0.2f)]
    [InlineData("below -50", 0, 0, -60, 0, 0, -1, 0, 0, 0.1f)]
    [InlineData("unseen too long", 0, 0, 20, 0, 0, 0, 0, 0.8f, 1.3f)]
    [InlineData("hidden behind the rock", 0, 3, 0.25f, 3, 0, 0, 0, 0.8f, 1.3f)]
    [InlineData("out of the helping camera", 3, 17.54f, -9.875f, 0, 0, 0, 0, 0.8f, 1.3f)]
    public void DeathPutsBallBackAndIsCounted(string reason, int level, float x, float y, float z, float vx, float vy, float vz, float alive, float dead)
    {
        // Each row puts the moving ball at (x, y, z) with velocity (vx, vy, vz): it must still be
        // moving after alive seconds and be inactive by dead seconds, e.g. below -50 it dies
        // within 0.1 s, while the unseen cases take between 0.8 and 1.3 s.
        Ball ball = Play.ToLevel(level);
        Vector3 start = ball.transform.position;
        // A strike makes the ball move; then it is put where it dies.
        Play.Strike(0, 130);
        ball.transform.position = new Vector3(x, y, z);
        ball.rb.velocity = new Vector3(vx, vy, vz);
        string printed = Play.Do("wait " + alive);
        Assert.True(ball.State == Ball.BallState.moving, reason);
        printed += Play.Do("wait " + (dead - alive));
        Assert.True(ball.State == Ball.BallState.inactive, reason);
        // A death is logged with the level number counted from 1 and counted in DeathCount_N; only
        // the kill tag plays the splash, and after resting the ball is back at its start with one
        // strike used.
        Assert.Contains("analytics: playerDies level=" + (level + 1) + " attempts_count=1", printed);
        Assert.Equal(1, PlayerPrefs.GetInt("DeathCount_" + (level + 1)));
        Assert.Equal(reason == "kill tag", LevelsManager.Instance.splash.isPlaying);
        Rest();
        Assert.Equal(start, ball.transform.position);
        Assert.Equal(2, StrikesShown());
    }

    [Fact]
    public void MoonPullsBallTowardItsCentre()
    {
        Ball ball = Play.ToLevel(3);
        // Level index 3 pulls toward (0, -20, 0): a ball left still at (13, 2, 0) must half a
        // second later move within 3° of the centre and be over 0.5 closer.
        Vector3 centre = new Vector3(0, -20, 0);
        Play.Strike(0, 130);
        ball.transform.position = new Vector3(13, 2, 0);
        ball.rb.velocity = Vector3.zero;
        Play.Do("wait 0.5");
        Assert.True(Vector3.Angle(centre - ball.transform.position, ball.rb.velocity) < 3);
        Assert.True((ball.transform.position - centre).magnitude < (new Vector3(13, 2, 0) - centre).magnitude - 0.5f);
    }

    [Fact]
    public void BallRestingNearEdgeShiftsCamera_ThenBushTurnsTransparent_NextDragEasesBack()
    {
        // A full diagonal drag with WeakStrikes stops the ball near the left edge; the camera then
        // slides to a negative local x and hides the Pointer until the ball is at least 34% of
        // 1080 px in. The Bush gets the transparent material, and the next strike puts camera and
        // material back within 0.3 s.
        Play.ToLevel(0, WeakStrikes);
        Play.Strike(300, 300);
        Rest();
        Play.Do("wait 0.05");
        Assert.True(Camera.main.transform.localPosition.x < 0);
        Assert.False(Play.Shown("Pointer"));
        Play.WaitFor(() => Play.Shown("Pointer"), 5);
        Play.Do("wait 0.1");
        Assert.True(Play.BallOnScreen().x >= 1080 * 0.34f - 1);
        MeshRenderer bush = Engine.Active<MeshRenderer>().First(r => r.name == "Bush");
        Assert.Same(Assets.TransparentMaterial, bush.material);
        Play.Strike(0, 150);
        Play.Do("wait 0.3");
        Assert.Equal(Vector3.zero, Camera.main.transform.localPosition);
        Assert.Same(Assets.DefaultMaterial, bush.material);

        // Resting beyond the bottom and right margins: the shift ends with the ball inside both.
        Ball.ActiveBall.transform.position = new Vector3(5.5f, 0.25f, -7);
        Ball.ActiveBall.rb.velocity = Vector3.zero;
        Rest();
        Play.WaitFor(() => Play.Shown("Pointer"), 5);
        Assert.True(Play.BallOnScreen().x <= 1080 * 0.66f + 1 && Play.BallOnScreen().y >= 1080 * 0.34f - 1);
    }

    [Fact]
    public void PocketShowsWordAndNextSublevel_LastOneWinsAndLoadsNextLevel()
    {
        Ball ball = Play.ToLevel(0);
        // The pocket reward is set to 30, so the coins shown once sublevel 2 starts are 32: the
        // two coins picked up plus 30.
        Assets.Rewards.ballInPocketReward = 30;
        Level level = LevelsManager.LoadedLevel;
        Pocket pocket = LevelsManager.Instance.pocket;
        Play.Strike(0, 300);
        // Sinking the ball shows one of the CheerfulWords and makes the ball inactive; 2.2 s later
        // sublevel 2 starts with the pocket moved, both sublevel markers lit and 4 strikes.
        Play.WaitFor(() => pocket.wordsCanvas.gameObject.activeSelf, 5);
        Assert.Contains(pocket.wordsText.text, Assets.CheerfulWords.words);
        Assert.Equal(Ball.BallState.inactive, ball.State);
        string printed = Play.Do("wait 2.2");
        Assert.Contains("sound: nextSublevel", printed);
        Assert.Equal(1, level.currentSubLevel);
        Assert.Equal(level.subLevels[1].pocketPosition.position, pocket.transform.position);
        Assert.True(Play.Shown("Sublevel_1") && Play.Shown("Sublevel_2"));
        Assert.Contains("text Coins: 32", Play.Screen());
        Rest();
        Assert.Equal(level.subLevels[1].cameraPositon.position, Camera.main.transform.position);
        Assert.Equal(4, StrikesShown());

        // Sinking the last sublevel wins: the WinPanel replaces the HUD, a game is counted and the
        // NewBallPanel appears; the next level, Islands_1, waits until CloseNewBall, and then
        // NextLevel becomes 2.
        Play.Strike(0, 300);
        Play.WaitFor(() => Play.Shown("WinPanel"), 8);
        Assert.False(Play.Shown("HUD"));
        Assert.Equal(1, PlayerPrefs.GetInt("gamesPlayedCount"));
        Assert.Equal(84, Shop.Instance.PlayerCoinsCount);
        Assert.True(Play.Shown("NewBallPanel"));
        Assert.DoesNotContain("scene: 2", Play.Do("wait 5"));
        printed = Play.Do("click CloseNewBall", "wait 5");
        Assert.Contains("analytics: levelStart level=2", printed);
        Assert.Equal("Islands_1(Clone)", LevelsManager.LoadedLevel.name);
        Assert.Equal(2, PlayerPrefs.GetInt("NextLevel"));
    }

    [Fact]
    public void LoseOfferCountsDownToLosePanel_RestartReplays_ReviveGivesFullStrikes()
    {
        // With one strike, resting fails into the revive offer, whose countdown shows 4 about 1.6
        // s later and turns into the LosePanel 4 s after that.
        Play.ToLevel(0, OneStrike);
        Play.Strike(0, 140);
        Rest();
        Play.Do("wait 1.5");
        Assert.Contains("text ReviveTime: 4", Play.Screen());
        Play.Do("wait 4");
        Assert.True(Play.Shown("LosePanel") && !Play.Shown("RevivePanel"));
        // Restart starts level 1 again, logging levelStart, and hides the LosePanel.
        string printed = Play.Do("click Restart", "wait 0.1");
        Assert.Contains("analytics: levelStart level=1", printed);
        Assert.False(Play.Shown("LosePanel"));

        Rest(30);
        Ball ball = Ball.ActiveBall;
        Vector3 start = ball.transform.position;
        Play.Strike(0, 140);
        Rest();
        // Revive closes both panels, sets the time scale back to 1, puts the ball back at its
        // start and gives the sublevel's one strike again.
        Play.Do("wait 0.1", "click Revive", "wait 0.1");
        Assert.False(Play.Shown("RevivePanel") || Play.Shown("LosePanel"));
        Assert.Equal(1, Time.timeScale);
        Rest();
        Assert.Equal(start, ball.transform.position);
        Assert.Equal(1, StrikesShown());
        Assert.Contains("sound: strike", Play.Strike(0, 140));
    }

    [Fact]
    public void CoinsAtSpawnsAddUpAndWinSavesThem()
    {
        Ball ball = Play.ToLevel(0);
        Level level = LevelsManager.LoadedLevel;
        Play.Strike(0, 300);
        // Picked-up coins count on screen at once but are saved only on winning; the next sublevel
        // spawns two new coins at its own spawns, and the win stores 64.
        Play.WaitFor(() => ball.State == Ball.BallState.inactive, 5);
        Assert.Empty(Engine.Active<Coin>());
        Assert.Contains("text Coins: 2", Play.Screen());
        Assert.Equal(0, PlayerPrefs.GetInt("Coins"));
        Play.Do("wait 2.2");
        Assert.Equal(2, Engine.Active<Coin>().Count);
        Assert.All(Engine.Active<Coin>(), c => Assert.Contains(level.subLevels[1].coinsSpawns, s => s.position == c.transform.position));
        Rest();
        Play.Strike(0, 300);
        Play.WaitFor(() => Play.Shown("WinPanel"), 8);
        Assert.Equal(64, PlayerPrefs.GetInt("Coins"));
    }

    [Fact]
    public void ShopShowsBuysAndUseEquipsNewBallInPlay()
    {
        Play.Launch();
        // 60 coins and 9 strikes are saved before entering; ShopProgress counts unlocked items, 1
        // of 6 at first.
        PlayerPrefs.SetInt("Coins", 60);
        PlayerPrefs.SetInt("strikesCount", 9);
        Play.ToLevelScene(0);
        Rest(30);
        string screen = Play.Do("click ShopButton", "screen");
        Assert.Contains("text ShopProgress: 1/6", screen);
        // Item_2 is locked behind a two-day streak, so it has no Buy; Item_6 costs 50 and previews
        // Ball_5.
        screen = Play.Do("click Item_2", "screen");
        Assert.Contains("text ItemDescription: Play 2 days in a row (1/2)", screen);
        Assert.DoesNotContain("button Buy", screen);
        screen = Play.Do("click Item_6", "screen");
        Assert.Contains("text ItemPrice: 50", screen);
        Assert.Equal("Ball_5", Engine.Active<UnityEngine.UI.Image>().First(i => i.name == "ItemPreview").sprite.name);
        // Buying takes 50 of the 60 coins and unlocks and selects ball 5.
        screen = Play.Do("click Buy", "screen");
        Assert.Contains("text Coins: 10", screen);
        Assert.Contains("text ShopProgress: 2/6", screen);
        Assert.Equal(10, PlayerPrefs.GetInt("Coins"));
        Assert.Equal(5, PlayerPrefs.GetInt("SelectedBall"));
        Play.Do("click CloseShop");

        Ball old = Ball.ActiveBall;
        // This strike, the tenth counted, unlocks another ball and opens the NewBallPanel; Use
        // equips ball 4 (logged as Equip name=5), swaps the old ball for one new Ball and saves it
        // as SelectedBall.
        Play.Strike(0, 140);
        Assert.True(Play.Shown("NewBallPanel"));
        string printed = Play.Do("click Use", "wait 0.1");
        Assert.Contains("analytics: Equip name=5", printed);
        Assert.Equal(4, PlayerPrefs.GetInt("SelectedBall"));
        Assert.Equal(4, Ball.ActiveBall.prefabId);
        // The old ball has been destroyed, which == null detects.
        Assert.True(old == null);
        Assert.Single(Engine.Active<Ball>());
    }

    [Fact]
    public void ProgressUnlocksBalls_TooFewCoinsBuysNothing()
    {
        Play.Launch();
        // Last played yesterday with a streak of 1, so launching makes it 2 and unlocks Item_2
        // (key ShopItemUnlocked_1) with a NewBallPanel and badges that viewing the item clears. 49
        // coins are one short of Item_6's 50, so Buy changes nothing.
        System.DateTime yesterday = System.DateTime.Now.AddDays(-1);
        PlayerPrefs.SetInt("lastYear", yesterday.Year);
        PlayerPrefs.SetInt("lastMonth", yesterday.Month);
        PlayerPrefs.SetInt("lastDay", yesterday.Day);
        PlayerPrefs.SetInt("dayInARow", 1);
        PlayerPrefs.SetInt("inHolesCount", 1);
        PlayerPrefs.SetInt("strikesCount", 9);
        PlayerPrefs.SetInt("Coins", 49);
        Play.Do("click Accept", "wait 4");
        Assert.True(Play.Shown("NewBallPanel"));
        Assert.Equal(1, PlayerPrefs.GetInt("ShopItemUnlocked_1"));
        Play.Do("click CloseNewBall");
        Assert.True(Play.Shown("ShopBadge"));
        Play.Do("click ShopButton");
        Assert.Contains(Engine.Active<Transform>(), t => t.name == "ItemBadge" && t.parent.name == "Item_2");
        Play.Do("click Item_2");
        Assert.False(Play.Shown("ItemBadge") || Play.Shown("ShopBadge"));
        string screen = Play.Do("click Item_6", "click Buy", "screen");
        Assert.Contains("text ShopProgress: 2/6", screen);
        Assert.Contains("text Coins: 49", screen);
        Assert.Contains("button Buy", screen);
        Assert.Equal(0, PlayerPrefs.GetInt("ShopItemUnlocked_5"));
        // TutorComplete skips the tutorial so that the strikes below are plain.
        PlayerPrefs.SetInt("TutorComplete", 1);
        Play.Do("click Play");
        Rest(30);

        // The tenth strike unlocks ShopItemUnlocked_4, sinking the ball then unlocks _2, and the
        // win unlocks _3, each with its own NewBallPanel.
        Play.Strike(0, 300);
        Assert.Equal(1, PlayerPrefs.GetInt("ShopItemUnlocked_4"));
        Play.Do("click CloseNewBall");
        Play.WaitFor(() => Play.Shown("NewBallPanel"), 5);
        Assert.Equal(1, PlayerPrefs.GetInt("ShopItemUnlocked_2"));
        Play.Do("click CloseNewBall");
        Rest();
        Play.Strike(0, 300);
        Play.WaitFor(() => Play.Shown("WinPanel"), 8);
        Assert.True(Play.Shown("NewBallPanel"));
        Assert.Equal(1, PlayerPrefs.GetInt("ShopItemUnlocked_3"));
    }

    [Fact]
    public void TutorialHandUntilFirstDrag_NeverAgain()
    {
        // On a first play the Hand appears about a second after the ball rests, at its x and less
        // than 330 px below it; the first strike completes the tutorial, stores TutorComplete and
        // hides the Hand, and later launches create no Tutorial at all.
        Play.Launch();
        Play.Do("click Accept", "wait 4", "click Play");
        Rest(30);
        Play.Do("wait 1.1");
        Transform hand = Engine.Active<Transform>().First(t => t.name == "Hand");
        Vector2 ball = Play.BallOnScreen();
        Assert.Equal(ball.x, hand.position.x, 1);
        Assert.True(hand.position.y < ball.y && hand.position.y > ball.y - 330);
        string printed = Play.Strike(0, 140);
        Assert.Contains("analytics: tutorialComplete", printed);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorComplete"));
        Assert.False(Play.Shown("Hand"));

        Play.Launch(keepProgress: true);
        Play.Do("wait 4", "click Play");
        Rest(30);
        Play.Do("wait 2");
        Assert.False(Play.Shown("Hand"));
        Assert.Null(UnityEngine.Object.FindObjectOfType<Tutorial>());
    }
}
