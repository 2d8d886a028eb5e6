/*
 * Registers three scene builders with Engine.Scenes by build index; each one creates its scene's
 * objects when run. Public fields are wired directly and private serialized ones through
 * Assets.Set. Boot builds the GDPR and privacy settings windows and a LoadingManager given the
 * shared levels prefab. Menu builds the main menu, shop, settings panel, cheats and back handling.
 * LevelScene builds the camera rig, pointer and tutorial, pocket, HUD, shop, cheats and a
 * LevelsManager given the same levels array. Shop and cheats come from helpers shared by menu and
 * level, which differ in how the new-ball panel closes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's build list, built in code: 0 boot, 1 menu, 2 level. Positions of UI objects are screen pixels.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Indices must match the scene numbers used elsewhere: Host loads 0, and the level's Home
        // button asks ui.LoadScene for 1.
        Engine.Scenes[0] = Boot;
        Engine.Scenes[1] = Menu;
        Engine.Scenes[2] = LevelScene;
    }

    static Camera MainCamera()
    {
        Camera camera = Build.Add<Camera>("Main Camera");
        // The MainCamera tag is what Camera.main finds, which Host.Screen uses.
        camera.tag = "MainCamera";
        return camera;
    }

    static Transform Canvas(Transform parent = null)
    {
        // A 1080 by 1920 rectangle centred at (540, 960) covers the whole screen in the pixel
        // coordinates Build.UI uses.
        GameObject canvas = Build.UI("Canvas", parent, 540, 960, 1080, 1920);
        canvas.AddComponent<Canvas>();
        return canvas.transform;
    }

    static void Boot()
    {
        MainCamera();
        Build.Add<EventSystem>("EventSystem");
        GdprWindowController gdpr = Build.Add<GdprWindowController>("GdprWindowController");
        // The boot canvas is a child of the GDPR controller's object, so both windows sit under
        // it.
        Transform canvas = Canvas(gdpr.transform);
        GdprWindowObject window = Window<GdprWindowObject>("GdprWindow", canvas, "GdprText", "Accept", "Settings");
        // A null negative name leaves the settings window with only its Save button.
        PrivacySettingsObject settings = Window<PrivacySettingsObject>("PrivacySettings", canvas, "PrivacyText", "Save", null);
        // Content holds the elements grid and the AfterTips text below it; their RectTransforms
        // and the window's CanvasGroup go to OnenableKostyl.
        OnenableKostyl content = Build.UI("Content", settings.transform, 540, 900, 900, 800).AddComponent<OnenableKostyl>();
        GridLayoutGroup grid = Build.UI("Elements", content.transform, 540, 900, 900, 600).AddComponent<GridLayoutGroup>();
        Text tips = Build.Text("AfterTips", content.transform, 540, 500);
        content.parentCanvasGroup = settings.GetComponent<CanvasGroup>();
        content.container = (RectTransform)content.transform;
        content.grid = (RectTransform)grid.transform;
        content.text = (RectTransform)tips.transform;
        content.blinkTarget = grid.gameObject;
        // These names must match declared fields exactly, or Set throws ArgumentException.
        Assets.Set(settings, "afterTipsText", tips);
        Assets.Set(settings, "elementsGrid", grid);
        Assets.Set(settings, "elementPrefab", Assets.PrivacyElement);
        Assets.Set(gdpr, "gdprWindow", window);
        Assets.Set(gdpr, "settingsWindow", settings);

        // Three service controllers are added with no fields set.
        Build.Add<FirebaseController>("FirebaseController");
        Build.Add<AdMobController>("AdMobController");
        Build.Add<FacebookController>("FacebookController");
        LoadingManager loading = Build.Add<LoadingManager>("LoadingManager");
        loading.levelsManagerPrefab = Assets.LevelsManagerPrefab;
        // The logo sits on a second root canvas, apart from the GDPR one.
        loading.logoImage = Build.Image("Logo", Canvas(), 540, 960).gameObject;
    }

    static T Window<T>(string name, Transform parent, string description, string positive, string negative) where T : WindowController
    {
        T window = Build.UI(name, parent, 540, 960, 1000, 1600).AddComponent<T>();
        // The description sits near the top at y 1500, the positive button at 300 and the negative
        // one at 180.
        Assets.Set(window, "descriptionText", Build.Text(description, window.transform, 540, 1500));
        Assets.Set(window, "positiveButton", Label(Build.Button(positive, window.transform, 540, 300)));
        if (negative != null) Assets.Set(window, "negativeButton", Label(Build.Button(negative, window.transform, 540, 180)));
        return window;
    }

    /// <summary>A button label whose text, the key, is looked up in the external texts.</summary>
    static Button Label(Button button)
    {
        // The key follows the button name: Accept gives gdpracceptbtn, Settings gives
        // gdprsettingsbtn, and any other name, here Save, gives privacysavebtn.
        string key = button.name == "Accept" ? "gdpracceptbtn" : button.name == "Settings" ? "gdprsettingsbtn" : "privacysavebtn";
        // The label takes the button's world position, which Build.UI set in pixels, so it lands
        // on the button.
        Build.Text(button.name + "Label", button.transform, button.transform.position.x, button.transform.position.y, key).gameObject.AddComponent<ExternalTextHelper>();
        return button;
    }

    static void Menu()
    {
        MainCamera();
        Build.Add<EventSystem>("EventSystem");
        Transform canvas = Canvas();
        MainMenuManager menu = Build.Add<MainMenuManager>("MainMenu", canvas);
        menu.currentLevelText = Build.Text("CurrentLevel", canvas, 400, 1200);
        menu.nextLevelText = Build.Text("NextLevel", canvas, 680, 1200);
        menu.coinsCounters = new[] { Build.Text("Coins", canvas, 900, 1800) };
        // menu.StartGame is passed as an Action and wrapped into the button's onClick.
        Build.Button("Play", canvas, 540, 700, menu.StartGame);
        // A null callback gives the menu's own new-ball buttons.
        Shop shop = MakeShop(canvas, null);
        Build.Add<RecordsCounter>("RecordsCounter").rewardsData = Assets.Rewards;
        SoundsManager sounds = Build.Add<SoundsManager>("SoundsManager");
        sounds.soundsData = Assets.Sounds;
        sounds.musicClip = Assets.Music;

        // The controller sits on a holder that stays inactive; its panel is shown through Show.
        SettingsController settings = Build.Obj("Settings", canvas, active: false).AddComponent<SettingsController>();
        // The panel is a sibling of the holder under the canvas, not its child, so it can be shown
        // while the holder stays inactive; it starts inactive.
        settings.mainPanel = Build.UI("SettingsPanel", canvas, 540, 960, 1000, 1600, false);
        Transform panel = settings.mainPanel.transform;
        settings.soundsOn = Build.Text("SoundOn", panel, 300, 1300, "sound on").gameObject;
        settings.musicOn = Build.Text("MusicOn", panel, 300, 1150, "music on").gameObject;
        settings.appIdText = Build.Text("UserId", panel, 540, 700, "User ID:");
        settings.deviceID = Build.Text("DeviceId", panel, 540, 600);
        // Opening and closing both go through Show, with true and false.
        Build.Button("SettingsButton", canvas, 150, 1750, () => settings.Show(true));
        Build.Button("CloseSettings", panel, 900, 1700, () => settings.Show(false));
        Build.Button("Sound", panel, 540, 1300, settings.OnSoundsButton);
        Build.Button("Music", panel, 540, 1150, settings.OnMusicButton);
        Build.Button("PrivacySettings", panel, 540, 1000, settings.PrivacySettings);
        Build.Button("Terms", panel, 540, 850, settings.TermsOfUse);
        Build.Button("Policy", panel, 540, 400, settings.PrivacyPolicy);

        Cheats cheats = MakeCheats(canvas);
        // The cheat objects are the DeleteSaves button and the log text; only the button is in
        // enabelCheatsButtons.
        cheats.allCheatObjects = new[] { Build.Button("DeleteSaves", canvas, 150, 300, cheats.DeleteSaves).gameObject, cheats.logText.gameObject };
        cheats.enabelCheatsButtons = new[] { cheats.allCheatObjects[0] };
        ResolutionChanger resolution = Build.Add<ResolutionChanger>("ResolutionChanger", canvas);
        resolution.text = Build.Text("Resolution", Build.UI("ResolutionPanel", canvas, 540, 100).transform, 540, 100);
        // Back runs both listeners in order, closing settings and then the shop.
        Build.Add<BackKostyl>("Back").onEscapeButton = Listeners(() => settings.Show(false), () => shop.Show(false));
    }

    static Cheats MakeCheats(Transform canvas)
    {
        Cheats cheats = Build.Add<Cheats>("Cheats");
        cheats.logText = Build.Text("CheatsLog", canvas, 540, 1500);
        return cheats;
    }

    static UnityEngine.Events.UnityEvent Listeners(params Action[] actions)
    {
        UnityEngine.Events.UnityEvent e = new UnityEngine.Events.UnityEvent();
        // Each Action is wrapped since AddListener takes a UnityAction.
        foreach (Action action in actions) e.AddListener(() => action());
        return e;
    }

    /// <summary>The shop panel; the new-ball panel's Use and Close go to onNewBall(use), or plainly to the shop in the menu.</summary>
    static Shop MakeShop(Transform canvas, Action<bool> onNewBall)
    {
        Shop shop = Build.Add<Shop>("Shop", canvas);
        // Both panels start inactive; the shop button opens the main one through Show(true).
        GameObject panel = Build.UI("ShopPanel", canvas, 540, 960, 1000, 1600, false);
        GameObject newBall = Build.UI("NewBallPanel", canvas, 540, 960, 800, 800, false);
        Button shopButton = Build.Button("ShopButton", canvas, 930, 1750, () => shop.Show(true));
        Build.Button("CloseShop", panel.transform, 900, 1700, () => shop.Show(false));
        Assets.Set(shop, "shopData", Assets.ShopData);
        Assets.Set(shop, "horizontalScroll", Build.UI("Scroll", panel.transform, 540, 900).AddComponent<Scrollbar>());
        Assets.Set(shop, "mainPanel", panel);
        // Private Shop fields are filled by Set; each name must match a field declared on Shop or
        // one of its base types.
        Assets.Set(shop, "buttonBuy", Build.Button("Buy", panel.transform, 540, 400, shop.BuySelectedBall).gameObject);
        Assets.Set(shop, "openBallPanel", newBall);
        Assets.Set(shop, "openBallPreview", Build.Image("NewBallPreview", newBall.transform, 540, 1000));
        Assets.Set(shop, "onButtonPreview", Build.Image("ShopButtonPreview", shopButton.transform, 930, 1750));
        // The badge is placed 50 right and 50 above the shop button's centre.
        Assets.Set(shop, "notifyIcons", new[] { Build.Text("ShopBadge", shopButton.transform, 980, 1800, "new").gameObject });
        Assets.Set(shop, "progressTexts", new[] { Build.Text("ShopProgress", panel.transform, 540, 1600) });
        Assets.Set(shop, "descriptionText", Build.Text("ItemDescription", panel.transform, 540, 600));
        Assets.Set(shop, "priceText", Build.Text("ItemPrice", panel.transform, 540, 500));
        Assets.Set(shop, "previewImage", Build.Image("ItemPreview", panel.transform, 540, 1300));
        ShopItem[] items = new ShopItem[Assets.ShopData.items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            // One slot per shop item, named Item_1 upward and spaced 130 apart from x = 200, so
            // six items end at 850; a new ShopData item gets a slot with no change here.
            ShopItem item = items[i] = Build.UI("Item_" + (i + 1), panel.transform, 200 + i * 130, 800, 120, 120).AddComponent<ShopItem>();
            // Clicking a slot calls its own Select.
            item.gameObject.AddComponent<Button>().onClick.AddListener(item.Select);
            item.previewImage = item.gameObject.AddComponent<Image>();
            // Each slot's badge sits 40 right and 40 above it, and its selected mark 60 below.
            item.notificationIcon = Build.Text("ItemBadge", item.transform, 240 + i * 130, 840, "new").gameObject;
            item.selectedIcon = Build.Text("ItemSelected", item.transform, 200 + i * 130, 740, "selected").gameObject;
        }
        Assets.Set(shop, "shopItems", items);
        Assets.Set(shop, "selectedIndicators", new[] { Build.Image("Page_1", panel.transform, 500, 200).gameObject, Build.Image("Page_2", panel.transform, 580, 200).gameObject });
        // In the menu, Use calls shop.UseNewBall and then hides the panel, and Close just hides
        // it; in a level, both buttons hand true or false to onNewBall instead.
        if (onNewBall == null)
        {
            Build.Button("Use", newBall.transform, 440, 700, shop.UseNewBall, () => newBall.SetActive(false));
            Build.Button("CloseNewBall", newBall.transform, 640, 700, () => newBall.SetActive(false));
        }
        else
        {
            Build.Button("Use", newBall.transform, 440, 700, () => onNewBall(true));
            Build.Button("CloseNewBall", newBall.transform, 640, 700, () => onNewBall(false));
        }
        return shop;
    }

    static void LevelScene()
    {
        Light light = Build.Add<Light>("Directional Light");
        Camera camera = MainCamera();
        CameraController cameraController = camera.gameObject.AddComponent<CameraController>();
        cameraController.moveSpeed = 3;
        cameraController.rotationSpeed = 3;
        // A second camera with a 100 degree field of view rides on the main camera and is handed
        // to LevelsManager.
        Camera helping = Build.Add<Camera>("HelpingCamera", camera.transform);
        helping.fieldOfView = 100;
        Build.Add<EventSystem>("EventSystem");
        Transform canvas = Canvas();

        // The pointer and its animation start inactive, and their Follow components use
        // canvasPosition.
        PointerHandler pointer = Build.UI("Pointer", canvas, 540, 960, 240, 240, false).AddComponent<PointerHandler>();
        Follow pointerFollow = pointer.gameObject.AddComponent<Follow>();
        pointerFollow.canvasPosition = true;
        pointer.imagesToShow = new[] { Build.Image("PointerImage", pointer.transform, 540, 960) };
        pointer.pointerAnim = Build.UI("PointerAnim", canvas, 540, 960, 100, 100, false);
        pointer.pointerAnim.AddComponent<Follow>().canvasPosition = true;
        cameraController.pointerHandler = pointer;
        // The tutorial hand is hidden at first and moves down by 0.3 of the screen width over 1
        // second, with a blink time of 0.5.
        Tutorial tutorial = Build.UI("Tutorial", canvas, 540, 960, 100, 100, false).AddComponent<Tutorial>();
        tutorial.pointerHandler = pointer;
        tutorial.handImage = Build.Image("Hand", tutorial.transform, 540, 960, null, false).transform;
        tutorial.moveDistanceByScreenWidth = 0.3f;
        tutorial.moveTime = 1f;
        tutorial.blinkTime = 0.5f;
        tutorial.moveDirection = Vector3.down;
        pointer.tutor = tutorial.gameObject;

        // A 200 by 200 box, 0.01 thick, turned 90 degrees about X so it lies flat. It is on
        // HelperLayer, the layer directionRaycasMask selects, and its Follow uses groundMask 256.
        BoxCollider helperBox = Build.Box("ColliderHelper", null, Vector3.zero, new Vector3(200, 200, 0.01f), Build.HelperLayer, trigger: true);
        helperBox.transform.localEulerAngles = new Vector3(90, 0, 0);
        Follow colliderHelper = helperBox.gameObject.AddComponent<Follow>();
        colliderHelper.groundMask = 1 << Build.GroundLayer;

        // The pocket is a trigger sphere of radius 0.35 on TriggerLayer, from Build.Sphere's
        // defaults.
        Pocket pocket = Build.Sphere("Pocket", null, Vector3.zero, 0.35f).gameObject.AddComponent<Pocket>();
        pocket.cheerfulWords = Assets.CheerfulWords;
        pocket.animator = Build.Obj("PocketModel", pocket.transform).AddComponent<Animator>();
        pocket.animator.AddState("Underground Idle", 1f);
        // Grow lasts 0.5 and names Idle as its next state.
        pocket.animator.AddState("Grow", 0.5f, "Idle");
        pocket.animator.AddState("Idle", 1f);
        // Both colours that Levels assigns to levels have a hole model here.
        pocket.holes = new[] { Hole(pocket, Pocket.HoleColor.black), Hole(pocket, Pocket.HoleColor.yellow) };
        pocket.wordsCanvas = Build.Add<Canvas>("Words", pocket.transform, new Vector3(0, 1, 0));
        pocket.wordsText = Build.Add<Text>("Word", pocket.wordsCanvas.transform);
        pocket.wordsMoveOffset = new Vector3(0, 1, 0);
        ParticleSystem splash = Build.Particles("Splash", null);

        UiController ui = MakeHud(canvas);
        // The level shop's new-ball buttons go to ui.CloseOpenBallPanel, with true for Use and
        // false for Close.
        MakeShop(canvas, ui.CloseOpenBallPanel);
        Cheats cheats = MakeCheats(canvas);
        GameObject cheatPanel = Build.UI("CheatsPanel", canvas, 540, 300, 1000, 200);
        for (int i = 0; i < Assets.LevelsManagerPrefab.levels.Length; i++)
        {
            // The index is copied because a for loop shares one variable across iterations;
            // without the copy every lambda would see its final value, the level count.
            int level = i;
            // Buttons Level_1 to Level_6 sit at x = 150, 300, ..., 900.
            Build.Button("Level_" + (i + 1), cheatPanel.transform, 150 + i * 150, 250, () => cheats.LoadLevelAndSetProgress(level));
        }
        Build.Button("DeleteSaves", cheatPanel.transform, 150, 150, cheats.DeleteSaves);
        cheats.allCheatObjects = new[] { cheatPanel, cheats.logText.gameObject };
        cheats.enabelCheatsButtons = new[] { cheatPanel };
        Build.Add<BallStatsLogger>("BallStats").text = Build.Text("BallStatsText", cheatPanel.transform, 540, 350);

        LevelsManager levels = Build.Add<LevelsManager>("LevelsManager");
        // This is the same array object as the prefab's, not a copy.
        levels.levels = Assets.LevelsManagerPrefab.levels;
        levels.cameraController = cameraController;
        levels.colliderHelper = colliderHelper;
        levels.helpingCamera = helping;
        levels.splash = splash;
        levels.mainCamera = camera;
        levels.directionalLight = light;
        levels.pointerHandler = pointer;
        levels.pocket = pocket;
        levels.coinPrefab = Assets.CoinPrefab;
    }

    static Pocket.Hole Hole(Pocket pocket, Pocket.HoleColor color)
    {
        // The hole name uses the enum name, e.g. Hole_black; the model is a flat renderer 0.7 wide
        // and 0.05 thick.
        GameObject model = Build.Obj("Hole_" + color, pocket.transform);
        Build.Renderer(model, new Vector3(0.7f, 0.05f, 0.7f));
        return new Pocket.Hole { holeModel = model, color = color };
    }

    static UiController MakeHud(Transform canvas)
    {
        UiController ui = Build.Add<UiController>("UI", canvas);
        // The HUD covers the screen and is given as disableOnWinStuff; the win, lose and revive
        // panels start inactive.
        GameObject hud = Build.UI("HUD", canvas, 540, 960, 1080, 1920);
        GameObject win = Build.UI("WinPanel", canvas, 540, 960, 1000, 1600, false);
        GameObject lose = Build.UI("LosePanel", canvas, 540, 960, 1000, 1600, false);
        GameObject revive = Build.UI("RevivePanel", canvas, 540, 960, 1000, 1600, false);
        GameObject strikes = Build.UI("Strikes", hud.transform, 540, 1650, 600, 100);
        // A single StrikeItem under Strikes is the template handed to the controller.
        Transform strikeItem = Build.UI("StrikeItem", strikes.transform, 400, 1650, 80, 80).transform;
        Build.Image("Strike", strikeItem, 400, 1650);
        // The sublevel icons, one per sublevel, appear twice with the same names: in the HUD and
        // on the revive panel.
        GameObject[] icons = { Build.Image("Sublevel_1", hud.transform, 480, 1550).gameObject, Build.Image("Sublevel_2", hud.transform, 600, 1550).gameObject };
        GameObject[] reviveIcons = { Build.Image("Sublevel_1", revive.transform, 480, 1550).gameObject, Build.Image("Sublevel_2", revive.transform, 600, 1550).gameObject };
        GameObject[] fills = new GameObject[5];
        // Five fill images stacked at y = 600, 660, ..., 840.
        for (int i = 0; i < fills.Length; i++) fills[i] = Build.Image("Fill_" + (i + 1), hud.transform, 100, 600 + i * 60).gameObject;
        GameObject[] winIcons = new GameObject[3];
        ParticleSystem[] winParticles = new ParticleSystem[3];
        for (int i = 0; i < winIcons.Length; i++)
        {
            // Win icons sit at x = 340, 540 and 740, each paired with a particle system of the
            // same number.
            winIcons[i] = Build.Image("WinIcon_" + (i + 1), win.transform, 340 + i * 200, 960).gameObject;
            winParticles[i] = Build.Particles("WinParticles_" + (i + 1), win.transform);
        }
        Assets.Set(ui, "fillImages", fills);
        Assets.Set(ui, "winPanel", win);
        Assets.Set(ui, "disableOnWinStuff", hud);
        Assets.Set(ui, "losePanel", lose);
        Assets.Set(ui, "reviveOfferPanel", revive);
        Assets.Set(ui, "reviveTimeText", Build.Text("ReviveTime", revive.transform, 540, 1100));
        Assets.Set(ui, "levelProgressTexts", new[] { Build.Text("LevelProgress", lose.transform, 540, 1200) });
        Assets.Set(ui, "coinsCounters", new[] { Build.Text("Coins", hud.transform, 900, 1850) });
        Assets.Set(ui, "templateStrikeItem", strikeItem);
        Assets.Set(ui, "additionalStrikeImage", Build.Image("ExtraStrike", hud.transform, 800, 1650).gameObject);
        Assets.Set(ui, "currentLevelTexts", new[] { Build.Text("CurrentLevel", hud.transform, 400, 1850) });
        Assets.Set(ui, "nextLevelTexts", new[] { Build.Text("NextLevel", hud.transform, 680, 1850) });
        Assets.Set(ui, "sublevelIcons", icons);
        Assets.Set(ui, "sublevelIconsRevive", reviveIcons);
        Assets.Set(ui, "winLoadingIcons", winIcons);
        Assets.Set(ui, "winLoadingParticles", winParticles);
        ui.arrow = Build.Image("Arrow", hud.transform, 540, 960, null, false).transform;
        ui.arrowClone = Build.UI("ArrowClone", hud.transform, 540, 960, 100, 100, false).AddComponent<Follow>();
        ui.arrowClone.canvasPosition = true;
        ui.forceFillImage = Build.Image("ForceFill", hud.transform, 100, 900);
        // A linear curve from (0, 0) to (1, 1) maps input to output unchanged.
        ui.forceFillCurve = AnimationCurve.Linear(0, 0, 1, 1);
        Build.Button("Revive", revive.transform, 540, 700, ui.OnReviveButton);
        // Restart reads LevelsManager.Instance when clicked; Home asks for scene 1, the menu.
        Build.Button("Restart", lose.transform, 540, 700, () => LevelsManager.Instance.Restart());
        Build.Button("Home", lose.transform, 540, 500, () => ui.LoadScene(1));
        return ui;
    }
}
