/*
 * Builds the shared assets and prefabs inside the callback handed to Engine.MakeAssets, and keeps
 * them in static fields that Scenes and Levels read later. The order inside the callback matters.
 * The materials come first because Build.Renderer assigns Assets.DefaultMaterial, and the ball,
 * coin and level prefabs all use Build.Renderer. Levels.Make also reads all three materials. Set
 * fills private serialized fields by reflection, so scene builders can wire components whose
 * fields are not public.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's assets and prefabs, made once per run outside every scene (placeholders for art and sound).
/// </summary>
public static class Assets
{
    public static Material DefaultMaterial, TransparentMaterial, SkyMaterial;
    public static Sprite Placeholder;
    public static AudioClip Music;
    public static SoundsData Sounds;
    public static RewardsSO Rewards;
    public static CheerfulWordsSO CheerfulWords;
    public static ShopDataSO ShopData;
    public static LevelsManager LevelsManagerPrefab;
    public static PrivacySettingsElement PrivacyElement;
    public static Coin CoinPrefab;

    public static void Make()
    {
        Engine.MakeAssets(() =>
        {
            DefaultMaterial = new Material("Default");
            TransparentMaterial = new Material("Transparent");
            SkyMaterial = new Material("Sky");
            Placeholder = new Sprite("Placeholder");
            // 44100 * 60 samples at 44100 Hz in one channel makes a 60-second clip.
            Music = AudioClip.Create("music", 44100 * 60, 1, 44100, false);
            // One SoundItem per SoundType value, each with a half-second clip (22050 samples at
            // 44100 Hz) and maxActive 2, so a new SoundType value gets an entry here with no other
            // change.
            Sounds = Build.Asset<SoundsData>(s => s.sounds = Enum.GetValues(typeof(SoundType)).Cast<SoundType>()
                .Select(type => new SoundsManager.SoundItem
                {
                    type = type,
                    clips = new[] { AudioClip.Create(type.ToString(), 22050, 1, 44100, false) },
                    maxActive = 2
                }).ToArray());
            Rewards = Build.Asset<RewardsSO>();
            CheerfulWords = Build.Asset<CheerfulWordsSO>(w => w.words = new[] { "Nice!", "Great!", "Perfect!" });
            // Item ids run 0 to 5 in array order, and each id names both the preview sprite and
            // the ball prefab; for example, id 3 gives "Ball_3" for both.
            ShopData = Build.Asset<ShopDataSO>(s => s.items = new[]
            {
                Item(0, Shop.UnlockableType.free, 0),
                Item(1, Shop.UnlockableType.days, 2),
                Item(2, Shop.UnlockableType.holes, 2),
                Item(3, Shop.UnlockableType.games, 1),
                Item(4, Shop.UnlockableType.strikes, 10),
                Item(5, Shop.UnlockableType.purchase, 50)
            });
            LevelsManagerPrefab = Build.Add<LevelsManager>("LevelsManager");
            // Scenes.LevelScene hands this same levels array to its own LevelsManager, and the
            // boot scene gives this object to its LoadingManager.
            LevelsManagerPrefab.levels = Levels.Make();
            PrivacyElement = PrivacyElementPrefab();
            CoinPrefab = MakeCoin();
        });
    }

    static ShopDataSO.ShopDataItem Item(int id, Shop.UnlockableType type, int price)
    {
        return new ShopDataSO.ShopDataItem { unlockableType = type, price = price, preview = new Sprite("Ball_" + id), ballPrefab = MakeBall(id) };
    }

    static Ball MakeBall(int id)
    {
        GameObject go = Build.Obj("Ball_" + id);
        go.layer = Build.BallLayer;
        // The ball root sits on BallLayer with a 0.25 radius sphere and a rigidbody; the visible
        // parts live on the child Model, whose renderer bounds of 0.5 match the sphere's diameter.
        go.AddComponent<SphereCollider>().radius = 0.25f;
        go.AddComponent<Rigidbody>();
        Ball ball = go.AddComponent<Ball>();
        ball.prefabId = id;
        ball.model = Build.Obj("Model", go.transform);
        Animator animator = ball.model.AddComponent<Animator>();
        animator.AddState("Idle", 1f);
        animator.AddState("Start", 0.5f, "Idle", ScriptableObject.CreateInstance<BallStartedBehaviour>());
        animator.AddState("Fall", 1f);
        animator.AddTransition("Fall", true, "Fall");
        Build.Renderer(ball.model, Vector3.one * 0.5f);
        ball.model.AddComponent<InvisibilityKostyl>().ball = ball;
        ball.moveEffect = Build.Particles("Trail", go.transform);
        return ball;
    }

    static PrivacySettingsElement PrivacyElementPrefab()
    {
        GameObject go = Build.UI("PrivacyElement", null, 540, 960, 800, 100);
        PrivacySettingsElement element = go.AddComponent<PrivacySettingsElement>();
        Set(element, "toggle", Build.UI("Toggle", go.transform, 200, 960).AddComponent<Toggle>());
        Set(element, "point", Build.Image("Point", go.transform, 200, 960));
        Set(element, "description", Build.Text("Description", go.transform, 600, 960));
        return element;
    }

    static Coin MakeCoin()
    {
        SphereCollider trigger = Build.Sphere("Coin", null, Vector3.zero, 0.3f);
        Coin coin = trigger.gameObject.AddComponent<Coin>();
        coin.modelTransform = Build.Obj("Model", coin.transform).transform;
        Build.Renderer(coin.modelTransform.gameObject, Vector3.one * 0.3f);
        coin.pickUpParticle = Build.Particles("PickUp", coin.transform);
        return coin;
    }

    /// <summary>Sets a [SerializeField] private field, as a scene file does.</summary>
    public static void Set(object target, string field, object value)
    {
        // Walks from the runtime type up through each base type with DeclaredOnly, because a
        // lookup on a derived type does not return a private field declared on a base class. The
        // first type declaring the name wins; if none does, an ArgumentException carrying the
        // field name is thrown.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        throw new ArgumentException(field);
    }
}
