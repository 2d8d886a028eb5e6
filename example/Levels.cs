/*
 * Builds the level prefabs for LevelsManagerPrefab. LevelWith gives each Level its ball physics,
 * aim controller settings, lighting colours, props and two sublevels. It then adds an opening of
 * the given Opening subtype and lets that kind's build method fill it. The moon level differs
 * throughout: it has no built-in gravity, a custom gravity value, one sphere as ground and gravity
 * centre, and sublevels placed by rotation rather than X offset. Sublevel points hang under the
 * level root and props under per-sublevel objects, so Cannon finds its first sublevel's props
 * through levelStuff[0]. Movers builds the rising or sinking groups that several openings share.
 */
using System;
using UnityEngine;

/// <summary>
/// The six level prefabs, one per opening kind, each with two sublevels (made inside Engine.MakeAssets).
/// </summary>
public static class Levels
{
    /// <summary>
    /// Array order is level order, and the index passed here drives hole colour and light colours
    /// in LevelWith.
    /// </summary>
    public static Level[] Make()
    {
        return new Level[]
        {
            LevelWith<CannonOpening>("Cannon_1", 0, Cannon),
            LevelWith<IslandsOpening>("Islands_1", 1, Islands),
            LevelWith<MedievalOpening>("Medieval_1", 2, Medieval),
            LevelWith<MoonOpening>("Moon_1", 3, Moon),
            LevelWith<WWestOpening>("WildWest_1", 4, WildWest),
            LevelWith<WaterMillOpening>("WaterMill_1", 5, WaterMill)
        };
    }

    /// <summary>What every level shares, then its opening on the child "Opening".</summary>
    static Level LevelWith<T>(string name, int index, Action<Level, T> build) where T : Opening
    {
        // Moon behaviour is chosen by this exact name, so renaming the level turns it off.
        bool moon = name == "Moon_1";
        Level level = Build.Add<Level>(name);
        Transform root = level.transform;
        level.ballSettings = Build.Asset<BallSettingsSO>(s =>
        {
            s.destroySelfTags = new[] { "Destroy" };
            s.killSelfTags = new[] { "Kill" };
            s.drag = 0;
            s.mass = 1;
            // Only the moon turns off built-in gravity and sets customGravity 0.15.
            s.useGravity = !moon;
            if (moon) s.customGravity = 0.15f;
        });
        level.gameController = Build.Add<GameController>("GameController", root);
        level.gameController.xzAim = true;
        level.gameController.settins = Build.Asset<GameControllerSO>(s =>
        {
            s.minForce = 2;
            s.maxForce = 10;
            s.minForceMultiplayer = 1;
            s.maxForceMultiplayer = 1;
            s.forceMode = ForceMode.VelocityChange;
            // Masks from the layer numbers: HelperLayer gives 1024. checkBallMask is 256 + 512 +
            // 2048 = 2816, covering ground, ball and obstacle. transparencyMask is 4096.
            s.directionRaycasMask = 1 << Build.HelperLayer;
            s.checkBallMask = (1 << Build.GroundLayer) | (1 << Build.BallLayer) | (1 << Build.ObstacleLayer);
            s.transparencyMask = 1 << Build.TransparentLayer;
            s.defaultMaterial = Assets.DefaultMaterial;
            s.transpMaterial = Assets.TransparentMaterial;
            s.checkBallRate = 2;
            s.screenWhidthPartToMaxForce = 0.33f;
        });
        level.shadow = Build.Add<Follow>("Shadow", root);
        // Even indices get black holes and odd ones yellow: Cannon black, Islands yellow, Medieval
        // black, Moon yellow, WildWest black, WaterMill yellow.
        level.holeColor = index % 2 == 0 ? Pocket.HoleColor.black : Pocket.HoleColor.yellow;
        // Ambient red rises 0.1 per index, from 0.2 for Cannon to 0.7 for WaterMill; light green
        // falls 0.05 per index, from 0.95 to 0.70.
        level.ambientColor = new Color(0.2f + 0.1f * index, 0.3f, 0.4f);
        level.directionalLightColor = new Color(1, 0.95f - 0.05f * index, 0.8f);
        level.skyMaterial = Assets.SkyMaterial;
        // The props prefab is a separate root object, not a child of the level, holding one tree
        // on the transparent layer.
        level.staticStuffPrefab = Build.Obj("Props_" + name);
        Build.Box("Tree", level.staticStuffPrefab.transform, new Vector3(-25, 2, 30), new Vector3(1, 4, 1), Build.TransparentLayer);
        level.directionalLightLocalRotation = new Vector3(50, -30, 0);
        level.rotateColliderHelperToGround = moon;
        level.ceerfulWordsXZOffset = 1;

        if (moon)
        {
            // One moon for both sublevels, so the one gravity centre is right for each.
            SphereCollider sphere = Build.Sphere("Moon", root, new Vector3(0, -20, 0), 20, Build.GroundLayer, false);
            // The radius 20 sphere is centred 20 below the origin, so its top touches y = 0. Its
            // renderer bounds of 40 span the diameter, and it is a solid ground collider, not a
            // trigger.
            Build.Renderer(sphere.gameObject, Vector3.one * 40);
            level.gameController.gravityCenter = sphere.transform;
            level.gameController.gravityAimOffset = 0.5f;
        }
        // Sublevels are made before the opening because the build callback may read
        // level.subLevels, as Cannon does.
        level.subLevels = new[] { SubLevel(root, 0, moon), SubLevel(root, 1, moon) };

        T opening = Build.Add<T>("Opening", root);
        // The opening camera point is local to the opening object, at (-8, 6, -10), pitched 20
        // degrees and turned 30.
        opening.cameraPosition = Build.Point("OpeningCamera", opening.transform, new Vector3(-8, 6, -10), new Vector3(20, 30, 0));
        level.opening = opening;
        build(level, opening);
        return level;
    }

    /// <summary>
    /// Sublevel k: its props under "Sublevel_k" (shown only while it is played), its points under the level root
    /// (the camera is parented to them). A normal sublevel lies at X = k*40; the Moon's two lie on the one moon,
    /// the second turned 90 degrees about its vertical axis.
    /// </summary>
    static Level.SubLevel SubLevel(Transform root, int k, bool moon)
    {
        // Normal sublevels differ only in X (0 and 40); the moon's differ only in yaw (0 and 90).
        float x = moon ? 0 : k * 40, yaw = moon ? k * 90 : 0;
        Quaternion turn = Quaternion.Euler(0, yaw, 0);
        Transform stuff = Build.Obj("Sublevel_" + k, root, new Vector3(x, 0, 0), new Vector3(0, yaw, 0)).transform;
        // Moon sublevels get no ground, water or wall boxes, since the moon sphere is their
        // ground.
        if (!moon)
        {
            Build.Box("Ground", stuff, new Vector3(0, -0.1f, 0), new Vector3(12, 0.2f, 16));
            // The Kill and Destroy tags on water and wall are the ones listed in the ball
            // settings' killSelfTags and destroySelfTags.
            Build.Box("Water", stuff, new Vector3(-9, -0.1f, 0), new Vector3(6, 0.2f, 16), Build.GroundLayer, "Kill");
            Build.Box("Wall", stuff, new Vector3(0, 0.5f, 8.6f), new Vector3(12, 1, 0.2f), Build.GroundLayer, "Destroy");
        }
        Build.Box("Rock", stuff, new Vector3(3, 1, 1), new Vector3(1, 2, 1), Build.ObstacleLayer);
        Build.Box("Bush", stuff, new Vector3(-3, 0.5f, -1), Vector3.one, Build.TransparentLayer, trigger: true);

        Transform Point(string name, float y, float z, float pitch = 0)
        {
            // Points go under the level root, not under the sublevel props, and their names end in
            // the sublevel number, such as BallStart_1. The offset is turned by yaw and then
            // shifted by x; for example, the moon's second ball start (0, 0.3, -3), turned 90
            // degrees, becomes (-3, 0.3, 0).
            return Build.Point(name + "_" + k, root, new Vector3(x, 0, 0) + turn * new Vector3(0, y, z), new Vector3(pitch, yaw, 0));
        }

        Transform[] coins = new Transform[4];
        // Four coin points along Z: -3, -1.5, 0 and 1.5 on normal sublevels, and -1.8, -0.6, 0.6
        // and 1.8 on the moon's.
        for (int i = 0; i < coins.Length; i++) coins[i] = Point("Coin" + i, 0.3f, moon ? -1.8f + 1.2f * i : -3 + 1.5f * i);
        // Sublevel 0 gets 3 strikes and a camera pitch of 35, sublevel 1 gets 4 and 38; both spawn
        // 2 coins among the four points.
        return new Level.SubLevel
        {
            strikesCount = 3 + k,
            coinsSpawnCount = 2,
            ballStartPosition = Point("BallStart", 0.3f, moon ? -3 : -5),
            pocketPosition = Point("Pocket", 0, moon ? 3 : 4),
            cameraPositon = Point("Camera", moon ? 8 : 9, moon ? -12 : -13, 35 + 3 * k),
            coinsSpawns = coins,
            levelStuff = new[] { stuff.gameObject }
        };
    }

    /// <summary>A group of movers that rise (or sink) by -startOffset into their placed positions.</summary>
    static MoversController Movers(string name, Transform parent, int count, Vector3 startOffset, float speed, Vector3 euler = default)
    {
        // Items stand 2 apart along X under the controller, each sharing the offset, speed and
        // euler; the controller's items array holds them in that order.
        MoversController controller = Build.Add<MoversController>(name, parent);
        controller.onDoneDelay = 0.5f;
        controller.items = new Mover[count];
        for (int i = 0; i < count; i++)
        {
            Mover mover = Build.Add<Mover>(name + "_" + i, controller.transform, new Vector3(2 * i, 0, 0), euler);
            mover.useOffset = true;
            mover.startOffset = startOffset;
            mover.moveSpeed = speed;
            controller.items[i] = mover;
        }
        return controller;
    }

    static void Cannon(Level level, CannonOpening opening)
    {
        Transform t = opening.transform;
        // CannonMovedBehaviour looks for the opening on the animator's parent.
        Animator cannon = Build.Animator(Build.Obj("Cannon", t, new Vector3(-6, 0, 12)), "Idle");
        // Both event times, 0.3 and 2.2, fall inside the 2.5 length given to Move.
        cannon.AddState("Move", 2.5f, "Idle", ScriptableObject.CreateInstance<CannonMovedBehaviour>())
            .AddEvent(0.3f, "StartFire")
            .AddEvent(2.2f, "StopFire");
        cannon.AddTransition("Move", true, "Move");
        cannon.gameObject.AddComponent<CannonAnimationEvents>().cannonOpening = opening;
        opening.cannonAnimator = cannon;
        opening.fire = Build.Particles("Fire", cannon.transform);
        opening.smoke = Build.Particles("Smoke", cannon.transform);
        opening.stonesMover = Movers("Stones", t, 2, new Vector3(0, -2, 0), 4);
        opening.bushesContainer = Build.Obj("Bushes", t);
        opening.shotForce = 10;
        opening.shotsRate = 0.3f;
        opening.fireworksDelay = 0.5f;
        opening.forceMode = ForceMode.VelocityChange;
        opening.projectileStartPosition = Build.Point("ProjectileStart", cannon.transform, new Vector3(0, 1, 0), new Vector3(-45, 0, 0));
        opening.projectiles = new CannonProjectile[3];
        // Three projectiles, each with a rigidbody whose gravity is off.
        for (int i = 0; i < opening.projectiles.Length; i++)
        {
            CannonProjectile projectile = Build.Add<CannonProjectile>("Projectile_" + i, t);
            projectile.gameObject.AddComponent<Rigidbody>().useGravity = false;
            projectile.fireworks = Build.Obj("Fireworks", projectile.transform);
            projectile.skin = Build.Obj("Skin", projectile.transform);
            opening.projectiles[i] = projectile;
        }

        // The geyser goes only into the first sublevel's props, found through levelStuff[0], as a
        // trigger box on TriggerLayer at local (4, 0.5, -3).
        Transform sublevel = level.subLevels[0].levelStuff[0].transform;
        Geyser geyser = Build.Box("Geyser", sublevel, new Vector3(4, 0.5f, -3), new Vector3(1.5f, 1, 1.5f), Build.TriggerLayer, trigger: true)
            .gameObject.AddComponent<Geyser>();
        geyser.force = 8;
        geyser.forceMode = ForceMode.VelocityChange;
        geyser.center = new Vector3(0, -1, 0);
    }

    static void Islands(Level level, IslandsOpening opening)
    {
        // Ship writes the effects and projectiles arrays straight into the opening's fields
        // through out parameters.
        opening.ship_1Animator = Ship(opening.transform, 1, ScriptableObject.CreateInstance<Ship_1_Behaviour>(), out opening.ship_1Effects, out opening.ship_1Projectiles);
        opening.ship_2Animator = Ship(opening.transform, 2, ScriptableObject.CreateInstance<Ship_2_Behavoiur>(), out opening.ship_2Effects, out opening.ship_2Projectiles);
        opening.ship_1FireEffect = Build.Particles("Fire", opening.ship_1Animator.transform);
        opening.shipsFireRate = 0.2f;
        opening.shootForce = 5;
    }

    /// <summary>Ship n, far behind the play area, facing the other ship, with two shells touching its hull.</summary>
    static Animator Ship(Transform parent, int n, StateMachineBehaviour arrived, out GameObject[] effects, out ShipProjectile[] projectiles)
    {
        // Ship 1 has side -1: it sits at X = -8 turned 90 degrees, facing +X toward ship 2 at X =
        // 8, which is turned -90; both stand at Z = 20 on layer 0.
        float side = n == 1 ? -1 : 1;
        BoxCollider hull = Build.Box("Ship_" + n, parent, new Vector3(8 * side, 0, 20), new Vector3(1, 1, 2), 0);
        hull.transform.localEulerAngles = new Vector3(0, -90 * side, 0);
        // The idle state name carries the ship number, e.g. "Ship-1 Idle".
        string idle = "Ship-" + n + " Idle";
        Animator animator = Build.Animator(hull.gameObject, idle);
        animator.AddState("ComeIN", 1.5f, "Sail", arrived);
        animator.AddState("Sail", 1f);
        animator.AddState("Sink", 1f);
        animator.AddTransition("ComeIN", true, "ComeIN");
        animator.AddTransition(idle, true, idle);
        animator.AddTransition("Sink", true, "Sink");

        effects = new GameObject[2];
        projectiles = new ShipProjectile[2];
        for (int i = 0; i < 2; i++)
        {
            effects[i] = Build.Obj("Effect_" + i, hull.transform);
            // Shells sit at X = -0.5 and 0.5, Z = 1.1, with radius 0.1. The hull's 2-long box ends
            // at Z = 1, so each shell's near edge touches it.
            ShipProjectile projectile = Build.Sphere("Projectile_" + i, hull.transform, new Vector3(i - 0.5f, 0, 1.1f), 0.1f, 0, false)
                .gameObject.AddComponent<ShipProjectile>();
            projectile.GetComponent<Rigidbody>().useGravity = false;
            projectile.model = Build.Obj("Model", projectile.transform);
            projectile.hitExplosion = Build.Particles("HitExplosion", projectile.transform);
            projectile.startCollider = hull;
            projectiles[i] = projectile;
        }
        return animator;
    }

    static void Medieval(Level level, MedievalOpening opening)
    {
        // Walls, castle and bridges all start 3 below and rise at speed 6; the bridges are also
        // tilted 300 degrees about X.
        Vector3 down = new Vector3(0, -3, 0);
        opening.wallsController = Movers("Walls", opening.transform, 2, down, 6);
        opening.castleController = Movers("Castle", opening.transform, 1, down, 6);
        opening.brigesController = Movers("Bridges", opening.transform, 2, down, 6, new Vector3(300, 0, 0));
        opening.brigesOpeningSpeed = 4;
        opening.openBrigesXEuler = 0;
    }

    static void Moon(Level level, MoonOpening opening)
    {
        Transform t = opening.transform;
        // A positive offset of 5, so this mover starts above its place and comes down.
        opening.mover = Movers("Mover", t, 1, new Vector3(0, 5, 0), 5);
        opening.cameraRotationSpeed = 20;
        // The rocket object starts inactive; RocketLanding names Landed as its next state.
        Animator rocket = Build.Animator(Build.Obj("Rocket", t, new Vector3(5, 0, 5), active: false), "Idle");
        rocket.AddState("RocketLanding", 1.5f, "Landed", ScriptableObject.CreateInstance<RocketLandedBehaviour>());
        rocket.AddState("Landed", 1f);
        opening.rocketAnimator = rocket;
        opening.smoke = Build.Particles("Smoke", rocket.transform);
        opening.fire = Build.Particles("Fire", rocket.transform);
        // The orbit point sits 25 back and 10 up from the centre point at the opening origin.
        opening.cameraOrbitPosition = Build.Point("CameraOrbit", t, new Vector3(0, 10, -25), new Vector3(20, 0, 0));
        opening.cameraRotationCenter = Build.Point("CameraCenter", t, Vector3.zero);
    }

    static void WildWest(Level level, WWestOpening opening)
    {
        // Up items start 3 below their places and Down items 3 above, both at speed 6.
        opening.upController = Movers("Up", opening.transform, 2, new Vector3(0, -3, 0), 6);
        opening.downController = Movers("Down", opening.transform, 2, new Vector3(0, 3, 0), 6);
    }

    static void WaterMill(Level level, WaterMillOpening opening)
    {
        Transform t = opening.transform;
        opening.upController = Movers("Up", t, 2, new Vector3(0, -3, 0), 6);
        opening.scalersController = Build.Add<ScalersController>("Scalers", t);
        opening.scalersController.items = new Scaler[2];
        for (int i = 0; i < 2; i++)
        {
            Scaler scaler = Build.Add<Scaler>("Scaler_" + i, opening.scalersController.transform, new Vector3(2 * i, 0, 0));
            scaler.zeroScaleOnAwake = true;
            scaler.scalingSpeed = 2;
            opening.scalersController.items[i] = scaler;
        }
        Animator mill = Build.Animator(Build.Obj("Mill", t), "Idle");
        mill.AddState("Start", 1f, "Spin", ScriptableObject.CreateInstance<MillStartedBehaviour>());
        mill.AddState("Spin", 1f);
        mill.AddTransition("Start", true, "Start");
        opening.millAnimator = mill;
        opening.boatAnimator = Build.Animator(Build.Obj("Boat", t), "Inactive", "Move");
        opening.boatAnimator.AddTransition("Move", true, "Move");
        opening.waterParticle = Build.Particles("Water", mill.transform);
    }
}
