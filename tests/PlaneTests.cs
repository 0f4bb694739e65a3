/*
 * Tests two generations of plane code. PlaneTests builds small prototype scenes by hand, then
 * steps frames until guns, bombs, borders, AI and the win checker act. PlaneBattleTests plays full
 * bombing matches: its constructor resets the engine, loads configs and the user, registers
 * prefabs, and hooks BuildScene into level loading so each scene gets its objects as it loads.
 * PlayToMap starts a match and plays until every player has a plane, and Place then poses single
 * planes. Dispose loads an empty level to end the match, and the constructor calls it too, so each
 * test starts clean.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;

public class PlaneTests
{
    // ---- prototype scene scripts ----

    static OldDestructible Target(string name, Vector3 pos, float health)
    {
        var go = new GameObject(name);
        go.transform.position = pos;
        go.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
        var d = go.AddComponent<OldDestructible>();
        d._damageMatrix_Team = new float[0];
        d._damageMatrix_Class = new float[0];
        d._health = health;
        return d;
    }

    [Fact]
    public void PrototypeSpawnsFromXmlFliesAndCameraFollows()
    {
        EngineHost.Reset();
        new GameObject("LevelBorders").AddComponent<LevelBordersOld>().verticalBorderTop = 100;
        var model = new GameObject("jap");
        model.AddComponent<PlaneController>();
        model.AddComponent<OldDestructible>();
        new GameObject("gun").AddComponent<SimpleMachineGun>().transform.parent = model.transform;
        new GameObject("bombs").AddComponent<BombDropper>().transform.parent = model.transform;
        new GameObject("guiNode").AddComponent<SpawnFloatingGUIObject>().transform.parent = model.transform;
        // The model is registered under "jap". The next frame must spawn a clone at the spawn
        // point, with health, gun damage, bomb radius and text filled in that the components built
        // here did not have.
        EngineHost.RegisterResource("jap", model);
        new GameObject("zPlanesCollection").AddComponent<PlaneCollections>().planes = new[] { model };
        new GameObject("spawn").transform.position = new Vector3(0, 30, 0);
        GameObject.Find("spawn").AddComponent<SpawnPoint>();

        EngineHost.RunFrame();
        var plane = GameObject.Find("jap(Clone)");
        Assert.Equal(new Vector3(0, 30, 0), plane.transform.position);
        Assert.Equal(250, plane.GetComponent<OldDestructible>()._health);
        Assert.Equal(100, plane.GetComponent<OldDestructible>()._lowHealth);
        Assert.Equal(10, plane.GetComponentInChildren<SimpleMachineGun>()._damage);
        Assert.Equal(3, plane.GetComponentInChildren<BombDropper>()._bombRadius);
        Assert.Equal("Zero", plane.GetComponentInChildren<SpawnFloatingGUIObject>()._floatingText);

        var cam = new GameObject("camera");
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 30, -20);
        cam.AddComponent<CameraFollower>().objectToFollow = plane;
        var flight = plane.GetComponent<PlaneController>();
        EngineHost.RunFrame();
        // The camera gets one frame to settle before the plane is told to head straight up. Twenty
        // frames must turn it almost fully (y > 0.99) and lift it past 33 from its start at 30.
        flight.SetNewDirection(Vector3.up);
        EngineHost.RunFrames(20);
        Assert.True(flight.GetGurrentDirection().y > 0.99f);
        Assert.True(plane.transform.position.y > 33);
        // The follower matches the plane's height, keeps its own depth of -20 and narrows the
        // field of view below 60.
        Assert.Equal(plane.transform.position.y, cam.transform.position.y, 3);
        Assert.Equal(-20, cam.transform.position.z, 3);
        Assert.True(cam.camera.fieldOfView < 60);
    }

    [Fact]
    public void PrototypeTurnsBackAtRightBorder()
    {
        EngineHost.Reset();
        var borders = new GameObject("LevelBorders").AddComponent<LevelBordersOld>();
        borders.horizontalBorderLeft = -50;
        borders.horizontalBorderRight = 0;
        var plane = new GameObject("plane");
        // The plane starts at x 1, already past the right border at 0. Within 40 frames its
        // heading must point toward negative x.
        plane.transform.position = new Vector3(1, 30, 0);
        var flight = plane.AddComponent<PlaneController>();

        EngineHost.RunFrames(40);
        Assert.True(flight.GetGurrentDirection().x < 0);
    }

    [Fact]
    public void PrototypeGunsAndBombsWinTheMission()
    {
        EngineHost.Reset();
        // Registers the level that the WIN! button is expected to reload.
        EngineHost.levelNames.Add("Proto");
        var plane = new GameObject("plane");
        plane.transform.position = new Vector3(0, 10, 0);
        var gun = new GameObject("gun").AddComponent<SimpleMachineGun>();
        gun.transform.parent = plane.transform;
        gun.transform.localPosition = Vector3.zero;
        // Zero spread and a range of 30 keep the shots on plane2, 10 away along z. At 10 damage
        // per hit, its health of 25 needs three hits.
        gun._damage = 10; gun._reloadTime = 0.1f; gun.rangeOfGun = 30; gun.spreadAngle = 0;
        var plane2 = Target("plane2", new Vector3(0, 10, 10), 25);

        var bombPrefab = new GameObject("bomb");
        bombPrefab.AddComponent<SphereCollider>();
        bombPrefab.AddComponent<BombObject>();
        EngineHost.RegisterResource("bomb", bombPrefab);
        var dropper = new GameObject("dropper").AddComponent<BombDropper>();
        dropper.transform.parent = plane.transform;
        dropper.transform.localPosition = Vector3.zero;
        // Bombs drop 0.1 s apart. The bunker sits 10 units straight below the dropper.
        dropper._bombPrefab = bombPrefab; dropper._reloadTime = 0.1f; dropper._rateOfFire = 1; dropper._safeTimeForBomb = 0.2f;
        var bunker = Target("bunker", new Vector3(0, 0, 0), 100);
        new GameObject("roof").AddComponent<BoxCollider>().transform.parent = bunker.transform;

        var win = new GameObject("mission").AddComponent<WinConditionChecker>();
        win.objectsToDestroyPrimary = new[] { plane2.gameObject, bunker.gameObject };
        win.objectsToDestroySecondary = new GameObject[0];
        win.planeToSave = plane;
        win.objectsToSave = new GameObject[0];
        // Empty lists decide nothing: neither button is drawn yet.
        EngineHost.QueueButton("WIN!");
        EngineHost.QueueButton("You loose!");
        EngineHost.RunFrame();
        Assert.Empty(EngineHost.loadedLevels);

        gun.Enable(true);
        // A destroyed OldDestructible ends up inactive, so activeSelf is the signal here. The gun
        // must leave the bunker below untouched.
        Assert.True(EngineHost.RunUntil(() => !plane2.gameObject.activeSelf, 40));
        Assert.True(bunker.gameObject.activeSelf);
        gun.Enable(false);
        dropper.Enable(true);
        Assert.True(EngineHost.RunUntil(() => !bunker.gameObject.activeSelf, 60));
        // One bomb takes the bunker's two parts as one hit.
        Assert.Equal(0, bunker._health);

        EngineHost.QueueButton("WIN!");
        // With both primary targets down, the WIN! button is drawn, and clicking it loads Proto
        // again.
        EngineHost.RunFrames(2);
        Assert.Equal("Proto", EngineHost.loadedLevels.Last());
    }

    [Fact]
    public void PrototypeAiTurnsToAndFiresAtEnemy()
    {
        EngineHost.Reset();
        var enemy = Target("enemy", new Vector3(-15, 20, 0), 1000);
        enemy.gameObject.tag = "Enemy";
        var plane = new GameObject("ai");
        plane.transform.position = new Vector3(0, 20, 0);
        var flight = plane.AddComponent<PlaneController>();
        var gun = new GameObject("gun").AddComponent<SimpleMachineGun>();
        gun.transform.parent = plane.transform;
        var ai = plane.AddComponent<SimpleAI>();
        ai._planeTargetTag = "Enemy";
        // Chances of 1 make picking the target and firing certain. Reaction and firing distances
        // of 20 cover the enemy 15 units away.
        ai._chanceToSelectPlaneAboveGroung = 1;
        ai._chanceToShoot = 1;
        ai._distanceToReactPlanes = ai._distanceToShoot = 20;

        Assert.True(EngineHost.RunUntil(() => gun.IsEnabled(), 100));
        // The gun may only start once the plane has turned toward the enemy, so heading and
        // direction to the enemy must have a positive dot product.
        Vector3 toEnemy = (enemy.transform.position - plane.transform.position).normalized;
        Assert.True(Vector3.Dot(flight.GetGurrentDirection(), toEnemy) > 0);
        // Deactivating the enemy must switch the gun off within two frames.
        enemy.gameObject.SetActive(false);
        EngineHost.RunFrames(2);
        Assert.False(gun.IsEnabled());

        // Random pilots flying at once each pick their own heading.
        var random1 = new GameObject("random1").AddComponent<PlaneController>();
        var random2 = new GameObject("random2").AddComponent<PlaneController>();
        random1.gameObject.AddComponent<TestRandomAI>();
        random2.gameObject.AddComponent<TestRandomAI>();
        EngineHost.RunFrames(10);
        Assert.NotEqual(random1.GetGurrentDirection(), random2.GetGurrentDirection());
    }
}

/// <summary>
/// Planes in a bombing match on the Photon stand-in: the network prefabs, the weapon prefabs and
/// each scene's objects are built here as the assets hold them, the scenes when the engine loads
/// them.
/// </summary>
public class PlaneBattleTests : System.IDisposable
{
    /// <summary>
    /// Marker prefabs that the constructor registers under Pointers/, each with a label and a
    /// FloatingGUIObject.
    /// </summary>
    static readonly string[] Pointers = { "FriendlyMarker", "EnemyMarker", "FriendlyNameMarker", "EnemyNameMarker", "FriendlyGroundMarker", "EnemyGroundMarker" };
    /// <summary>
    /// BuildScene sets these when the HUD and shop scenes load. Tests reach their controls through
    /// them.
    /// </summary>
    GameObject _hud, _shop;

    public PlaneBattleTests()
    {
        // Ends any match left by an earlier test before the reset.
        Dispose();
        EngineHost.Reset();
        // A new temporary folder per run keeps saved user data apart between tests.
        EngineHost.persistentDataPath = System.IO.Directory.CreateTempSubdirectory("planes").FullName;
        Env.configs.Load(null);
        Env.user.LoadFromPreferences();
        Env.user.name = "Ace";
        // Matches use the p_biplane config unless a test selects another plane before PlayToMap.
        Env.user.selectedPlane = Env.configs.GetConfig<PlaneCfg>("p_biplane");
        Asset("System/Channels/[system]MatchChannel", typeof(PhotonView), typeof(MatchSystemChannel));
        Asset("System/Chat/[system]QuickChat", typeof(PhotonView), typeof(QuickChat));
        Asset("System/Planes/planeRoot", typeof(PhotonView), typeof(PlaneRoot));
        Asset("Weapons/ProjectileManagers/BulletsParticles", typeof(ModelsProjectileManager));
        Asset("Weapons/ProjectileManagers/BombsModels", typeof(ModelsProjectileManager));
        foreach (string name in Pointers)
            Asset("Pointers/" + name, typeof(dfLabel), typeof(FloatingGUIObject));
        foreach (string name in new[] { "TutorialPopup", "VictoryPopup", "DefeatPopup", "DrawPopup" })
            ScreenKit.Popup(name);
        // From here on, each level load calls BuildScene with the level's name.
        EngineHost.onLevelLoaded = BuildScene;
    }

    /// <summary>Ends the match; its planes go with a level load.</summary>
    public void Dispose()
    {
        // Two frames let the Empty load and the object teardown finish before the game mode and
        // start parameters are cleared.
        Application.LoadLevel("Empty");
        EngineHost.RunFrames(2);
        Env.game.ClearGameMode();
        Env.game.ResetStartParams();
    }

    /// <summary>A prefab: registered before its components are added, so none of them wakes.</summary>
    static GameObject Asset(string path, params System.Type[] components)
    {
        // Named after the last path segment: "System/Planes/planeRoot" gives "planeRoot".
        var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        EngineHost.RegisterResource(path, go);
        foreach (System.Type type in components)
            go.AddComponent(type);
        return go;
    }

    void BuildScene(string level)
    {
        if (level == "TeamMatchmakingGUI")
            ScreenBuilder.Build(Env.gui.matchmaking);
        else if (level == "Planes_Shop_UI")
            _shop = Shop();
        else if (level == "HUD_Bombing")
        {
            _hud = ScreenBuilder.Build(new HUDModel());
            _hud.AddComponent<HUDOnLoadActions>();
            new GameObject("UI Camera").AddComponent<Camera>();
            // A center sprite goes under the HUD's Joystick node.
            new GameObject("center").AddComponent<dfSprite>().transform.parent = ScreenBuilder.Find<Transform>(_hud, "Joystick");
        }
        else if (level.StartsWith("Map"))
        {
            var bordersObject = new GameObject("LevelBorders");
            // The object stays inactive while the four border markers are assigned. The component
            // therefore wakes only once every border is set.
            bordersObject.SetActive(false);
            var borders = bordersObject.AddComponent<LevelBorders>();
            borders.leftBorderObject = Marker(-100, 0);
            borders.rightBorderObject = Marker(100, 0);
            borders.topBorderObject = Marker(0, 100);
            borders.bottomBorderObject = Marker(0, -20);
            bordersObject.SetActive(true);
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<CameraController>().positionOffset = new Vector3(0, 0, -30);
            var setup = new GameObject("BombingSetup").AddComponent<BombingSetup>();
            // Team one's targets start at x -60, team two's at 60.
            setup.teamOneObjects = new BombingSetup.TeamObjects() { protectionObjects = Targets(-60) };
            setup.teamTwoObjects = new BombingSetup.TeamObjects() { protectionObjects = Targets(60) };
        }
    }

    /// <summary>The shop scene, with the plane marks.</summary>
    static GameObject Shop()
    {
        GameObject root = ScreenKit.Shop();
        // The shop plane spawns at x -30, turned by the 90° yaw to face +x, and is removed at x
        // 30.
        ScreenBuilder.Find<Transform>(root, "planeSpawnPosition").position = new Vector3(-30, 0, 0);
        ScreenBuilder.Find<Transform>(root, "planeSpawnPosition").rotation = Quaternion.Euler(0, 90, 0);
        ScreenBuilder.Find<Transform>(root, "planeDestroyPosition").position = new Vector3(30, 0, 0);
        return root;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    static Transform Marker(float x, float y)
    {
        var t = new GameObject("border").transform;
        t.position = new Vector3(x, y, 0);
        return t;
    }

    static Destructible[] Targets(float x)
    {
        return Enumerable.Range(0, 3).Select(i =>
        {
            var target = new GameObject("target");
            target.SetActive(false);
            target.transform.position = new Vector3(x + 10 * i, -19, 0);
            target.AddComponent<BoxCollider>().size = new Vector3(4, 2, 4);
            target.AddComponent<PhotonView>();
            var d = target.AddComponent<Destructible>();
            d.healthValue = 50;
            target.SetActive(true);
            return d;
        }).ToArray();
    }

    static GameModeBombing mode
    {
        get { return (GameModeBombing)Env.game.activeGameMode; }
    }

    static IPlayer user
    {
        get { return mode.userPlayer; }
    }

    /// <summary>Starts a bombing match and plays until every plane is spawned.</summary>
    static void PlayToMap(bool bots = false)
    {
        Env.game.StartGame(new GameplayLauncher.StartParams());
        // Allows up to 400 frames for the match to reach Gameplay, then 10 more for every player
        // to have a plane.
        Assert.True(EngineHost.RunUntil(() => mode.state == GameModeState.Gameplay, 400));
        Assert.True(EngineHost.RunUntil(() => mode.players.All(p => p.warPlane != null), 10));
        // Without bots, every BotController is removed so that only the test moves planes. The
        // closing frame lets those destroys take effect.
        if (!bots)
            foreach (BotController bot in Object.FindObjectsOfType(typeof(BotController)))
                Object.Destroy(bot);
        EngineHost.RunFrame();
    }

    /// <summary>Puts a plane at a point, heading along dir, flying on or holding still.</summary>
    static WarPlane Place(IPlayer player, Vector3 pos, Vector3 dir, bool flying)
    {
        // Rotation speed is raised to 1e6 for one frame so the plane turns to dir at once, then
        // put back. Position is set after the turn. A disabled flight controller holds the plane
        // still.
        WarPlane plane = player.warPlane;
        PlaneMovementCfg flight = plane.flightController.parameters;
        float rate = flight.rotationSpeed;
        flight.rotationSpeed = 1e6f;
        plane.flightController.targetDirection = dir;
        EngineHost.RunFrame();
        flight.rotationSpeed = rate;
        plane.transform.position = pos;
        plane.flightController.enabled = flying;
        return plane;
    }

    static float Heading(WarPlane plane)
    {
        Vector3 dir = plane.flightController.direction;
        return Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
    }

    static dfLabel Label(GameObject root, string name)
    {
        return ScreenBuilder.Find<dfLabel>(root, name);
    }

    [Fact]
    public void SpawnGivesEachPlayerAPlaneBuiltFromItsConfig()
    {
        // An upgrade is started and finished before the match, so the user's plane is built from
        // the upgraded config.
        Env.user.selectedPlaneState.StartUpgrade("up_bip_hp1", 0);
        Env.user.selectedPlaneState.FinishCurrentUpgrade();
        PlayToMap(true);
        foreach (IPlayer p in mode.players)
        {
            PlaneCfg cfg = Env.configs.GetUpgradedPlaneCfg(p.planeCfg.id, p.planeUpgradesString);
            WarPlane plane = p.warPlane;
            Assert.Same(p, plane.owner);
            // Each plane is on the physics layer named after its team.
            Assert.Equal(LayerMask.NameToLayer(p.team.teamName.ToString()), plane.gameObject.layer);
            Assert.Equal(cfg.uiHealth, plane.destructible.maxHealth);
            Assert.Equal(cfg.flightParameters.speed, plane.flightController.velosity);
            Assert.Equal(cfg.gunCfg.damage, plane.weaponController.GetWeaponInSlot(WeaponSlot.Gun).damage);
            Assert.Equal(cfg.bombCfg.clipSize, plane.weaponController.GetWeaponInSlot(WeaponSlot.Bomb).clipSize);
            Assert.Equal(p.isBot, plane.GetComponent<BotController>() != null);
        }
        WarPlane mine = user.warPlane;
        Assert.Equal(110, mine.destructible.health);
        Assert.Equal(12, mine.flightController.velosity);
        Assert.Equal(4, mine.weaponController.GetWeaponInSlot(WeaponSlot.Gun).damage);
        // No exception may have been logged at any point in starting the match.
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void JoystickTurnsThePlaneTowardTheStickAtItsRotationSpeed()
    {
        PlayToMap();
        WarPlane plane = Place(user, new Vector3(0, 40, 0), Vector3.right, true);
        float rate = plane.flightController.parameters.rotationSpeed;

        EngineHost.SetAxis("Vertical", 1);
        Assert.True(EngineHost.RunUntil(() => plane.flightController.isPlaneRotating, 3));
        // Releasing the stick does not stop the turn: one more frame must add rate × frameTime
        // degrees of heading.
        EngineHost.SetAxis("Vertical", 0);
        float before = Heading(plane);
        EngineHost.RunFrame();
        Assert.Equal(rate * EngineHost.frameTime, Heading(plane) - before, 3);

        // Enough frames for a 90° turn, rounded up: rate 180 and frameTime 0.02 give 3.6° per
        // frame, so 25 frames. The plane must end pointing straight up with no turn left, and the
        // camera 30 units behind it.
        EngineHost.RunFrames(Mathf.CeilToInt(90 / (rate * EngineHost.frameTime)));
        Assert.Equal(1, plane.flightController.direction.y, 3);
        Assert.Equal(0, plane.flightController.targetDirectionDelta, 3);
        Assert.Equal(plane.transform.position + new Vector3(0, 0, -30), Camera.main.transform.position);
    }

    [Fact]
    public void GunsReduceAPlaneInLineToDestructionCreditedToTheShooter()
    {
        PlayToMap();
        EngineHost.frameTime = 0.02f;
        IPlayer enemy = mode.players.First(p => p.team.isEnemy);
        // Both planes are held still, 10 apart on one line, the enemy facing back toward the user.
        WarPlane target = Place(enemy, new Vector3(10, 40, 0), Vector3.left, false);
        WarPlane plane = Place(user, new Vector3(0, 40, 0), Vector3.right, false);
        // A gun set after the owner and the owner's shared seed takes the team mask and the seed.
        plane.GetComponent<PhotonView>().RPC("SetRandomSeedRPC", PhotonTargets.All, 7);
        plane.weaponController.SetWeapon(WeaponSlot.Gun, user.finalPlaneCfg.gunCfg);
        IProjectileWeapon gun = plane.weaponController.GetWeaponInSlot(WeaponSlot.Gun);
        var shots = new System.Collections.Generic.List<Vector3>();
        gun.projectileDropped += (w, id, pos, dir) => shots.Add(dir);
        // -2 means no destruction has been reported yet.
        int destroyer = -2;
        target.destructible.destroyedEvent += (d, id) => destroyer = id;
        float damage = gun.damage;

        // Holding the HUD fire button: the first hit must take off exactly one gun damage.
        ScreenBuilder.Find<dfButton>(_hud, "ButtonGuns").DoMouseDown();
        Assert.True(EngineHost.RunUntil(() => target.destructible.health < target.destructible.maxHealth, 20));
        Assert.Equal(target.destructible.maxHealth - damage, target.destructible.health);
        float half = user.finalPlaneCfg.gunCfg.projectileCone / 2;
        // The first shot is the joint's forward direction rotated about z by -half + 2·half·r.
        // Here r is the first NextDouble of a System.Random seeded with 7, the same seed the RPC
        // set.
        Assert.Equal(Quaternion.Euler(0, 0, -half + 2 * half * (float)new System.Random(7).NextDouble()) * gun.jointTransform.forward, shots[0]);
        Assert.True(EngineHost.RunUntil(() => target.destructible.isDestructed, 400));
        // The destroyed event must name the user's id as the destroyer.
        Assert.Equal(user.id, destroyer);
    }

    [Fact]
    public void BombDroppedOverAGroundTargetDestroysIt()
    {
        PlayToMap();
        // The first ground target of the enemy team.
        Destructible target = BombingSetup.instance.GetTeamSetupedDestructibles(mode.GetEnemyTeam(user.team.teamName).teamName)[0];
        PlaneCfg cfg = user.finalPlaneCfg;
        // The bomb leaves 3 below the plane at the plane's speed plus its own and falls onto the
        // target's top (its trace radius above it).
        float fall = 6 - 3 - (target.transform.position.y + 2);
        // With the target at -19 the fall runs from 3 down to -17, 20 units. Fall time is
        // sqrt(2·20/g), so g 10 gives 2 s, and the lead is the combined horizontal speed times
        // that time.
        float lead = (cfg.flightParameters.speed + cfg.bombCfg.projectileSpeed) * Mathf.Sqrt(2 * fall / cfg.bombCfg.projectileGravity);
        // The plane starts lead units left of the target at height 6, flying right.
        Place(user, new Vector3(target.transform.position.x - lead, 6, 0), Vector3.right, true);
        // A hut of two parts beside the target takes the blast once.
        var hut = new GameObject("hut");
        Child<BoxCollider>(hut, "wall");
        Child<BoxCollider>(hut, "roof");
        hut.transform.position = target.transform.position + new Vector3(0, 0, 4);
        Destructible hutHealth = hut.AddComponent<Destructible>();
        // Health of 1.5 bomb damages with multipliers of 1, so the expected 0.5 damages left means
        // exactly one full hit.
        hutHealth.Init(1.5f * cfg.bombCfg.damage, new[] { 1f, 1f, 1f });

        dfButton bombs = ScreenBuilder.Find<dfButton>(_hud, "ButtonBombs");
        bombs.DoMouseDown();
        // Pressing for one frame and then releasing drops one bomb, leaving the clip one short.
        EngineHost.RunFrame();
        bombs.DoMouseUp();
        Assert.Equal(cfg.bombCfg.clipSize - 1, user.warPlane.weaponController.GetWeaponInSlot(WeaponSlot.Bomb).clipAmount);
        Assert.True(EngineHost.RunUntil(() => target.isDestructed, 60));
        Assert.Equal(0.5f * cfg.bombCfg.damage, hutHealth.health);
    }

    [Fact]
    public void FighterBotTurnsTowardAndFiresAtAnEnemy()
    {
        PlayToMap(true);
        IPlayer botPlayer = mode.players.First(p => p.team.isEnemy);
        BotController bot = botPlayer.warPlane.GetComponent<BotController>();
        // Only the chosen enemy bot keeps its AI and the user's teammates are destroyed, so the
        // user's plane is the bot's only target.
        foreach (BotController other in Object.FindObjectsOfType(typeof(BotController)))
            if (other != bot)
                Object.Destroy(other);
        foreach (IPlayer mate in mode.players.Where(p => !p.team.isEnemy && p != user))
            mate.warPlane.destructible.Destruct(-1);
        WarPlane plane = Place(user, new Vector3(0, 40, 0), Vector3.right, false);
        // The user is held still at (0, 40). The bot starts 40 units to its left, flying toward
        // it.
        WarPlane botPlane = Place(botPlayer, new Vector3(-40, 40, 0), Vector3.right, true);
        bot.SetParameters(Env.configs.GetConfig<BotCfg>("bot_fighter_easy"));
        bot.RestartAI();

        Assert.True(EngineHost.RunUntil(() => plane.destructible.health < plane.destructible.maxHealth, 400));
        // By the first hit, the bot must be heading within 30° of the user.
        Assert.True(Vector3.Angle(botPlane.flightController.direction, plane.transform.position - botPlane.transform.position) < 30);

        // Its only target shot down mid-burst, the bot holds its fire.
        int shots = 0;
        botPlane.weaponController.GetWeaponInSlot(WeaponSlot.Gun).projectileDropped += (w, id, pos, dir) => shots++;
        plane.destructible.Destruct(-1);
        EngineHost.RunFrames(200);
        Assert.Equal(0, shots);
    }

    [Fact]
    public void DivingIntoTheGroundDestroysThePlaneButTheSideBorderTurnsItBack()
    {
        PlayToMap();
        int destroyer = -2;
        // -2 until the event fires. A crash into the ground must credit the user's own id.
        user.warPlaneDestroyedEvent += (p, id) => destroyer = id;
        IPlayer mate = mode.players.First(p => p != user);
        // Half a unit short of the right border at 100 and heading right: within three frames it
        // must turn back without crossing 100 or being destroyed.
        WarPlane other = Place(mate, new Vector3(99.5f, 40, 0), Vector3.right, true);
        Assert.True(EngineHost.RunUntil(() => other.flightController.direction.x < 0, 3));
        Assert.True(other.transform.position.x < 100);
        Assert.False(other.destructible.isDestructed);

        // Half a unit above the bottom border at -20, heading down: the crash must happen within
        // five frames.
        WarPlane plane = Place(user, new Vector3(0, -19.5f, 0), Vector3.down, true);
        Assert.True(EngineHost.RunUntil(() => plane.destructible.isDestructed, 5));
        Assert.Equal(user.id, destroyer);
        Assert.False(plane.flightController.enabled);
        Assert.True(ScreenBuilder.Find<dfPanel>(_hud, "DeathCameraPanel").IsVisible);

        // Next camera must switch the view to a living plane on the user's team.
        ScreenBuilder.Find<dfButton>(_hud, "NextCameraButton").DoMouseDown();
        WarPlane watched = CameraController.instance.targetObjectTransform.GetComponent<WarPlane>();
        Assert.Same(user.team, watched.owner.team);
        Assert.False(watched.destructible.isDestructed);

        // A plane with no owner crashes as well.
        WarPlane stray = Place(mate, new Vector3(50, -19.5f, 0), Vector3.down, true);
        stray.owner = null;
        Assert.True(EngineHost.RunUntil(() => stray.destructible.isDestructed, 5));

        // Respawning replaces the plane. One more frame lets the HUD swap the death panel for the
        // controls.
        user.Spawn(null);
        Assert.True(EngineHost.RunUntil(() => user.warPlane != plane, 10));
        EngineHost.RunFrame();
        Assert.False(ScreenBuilder.Find<dfPanel>(_hud, "DeathCameraPanel").IsVisible);
        Assert.True(ScreenBuilder.Find<dfPanel>(_hud, "ControlsPanel").IsVisible);
    }

    [Fact]
    public void HudFollowsHealthReloadAndTime()
    {
        Env.user.selectedPlane = Env.configs.GetConfig<PlaneCfg>("p_stormer");
        PlayToMap();
        WarPlane plane = user.warPlane;
        // The stormer config shows 160 on the label. A 30-damage hit must show 130 at once, with
        // no frame run.
        Assert.Equal("160", Label(_hud, "HealthLabel").Text);
        plane.destructible.Hit(new DamageInfo() { damage = 30 }, Vector3.zero, Vector3.zero);
        Assert.Equal("130", Label(_hud, "HealthLabel").Text);

        IProjectileWeapon gun = plane.weaponController.GetWeaponInSlot(WeaponSlot.Gun);
        dfButton fire = ScreenBuilder.Find<dfButton>(_hud, "ButtonGuns");
        fire.DoMouseDown();
        // Firing until the clip is empty starts the reload.
        Assert.True(EngineHost.RunUntil(() => gun.clipAmount == 0, 200));
        fire.DoMouseUp();
        // The countdown runs from the whole reload time, 2.5 s, in steps of 0.1 s.
        Assert.True(EngineHost.RunUntil(() => Label(_hud, "MGunLabel").Text.EndsWith("s"), 5));
        Assert.Equal("2.4s", Label(_hud, "MGunLabel").Text);
        // The label is red while the reload counts down, and shows the clip size again once it
        // ends.
        Assert.Equal((Color32)Color.red, Label(_hud, "MGunLabel").Color);
        Assert.True(EngineHost.RunUntil(() => Label(_hud, "MGunLabel").Text == gun.clipSize.ToString(), 60));

        int sec = (int)mode.gameRestTime;
        // Remaining time is shown as minutes, then two-digit seconds: 125 s reads "2 : 05".
        Assert.Equal(string.Format("{0} : {1:00}", sec / 60, sec % 60), Label(_hud, "Label").Text);
    }

    [Fact]
    public void ShopShowsTheSelectedPlaneAndBrowsesToTheNext()
    {
        Env.gui.shop.Show();
        // Showing the shop loads its scene, which BuildScene stores in _shop. Two more frames let
        // the plane spawn.
        Assert.True(EngineHost.RunUntil(() => _shop != null, 10));
        EngineHost.RunFrames(2);
        WarPlane plane = (WarPlane)Object.FindObjectOfType(typeof(WarPlane));
        Assert.Equal(Env.user.selectedPlane.id, plane.constructionCfg.id);
        Assert.NotNull(plane.visual.GetComponent<MeshRenderer>());
        Vector3 shopPos = ScreenBuilder.Find<Transform>(_shop, "planeShopPosition").position;
        float away = (plane.transform.position - shopPos).magnitude;
        EngineHost.RunFrame();
        // The distance to the shop spot must shrink each frame until the plane sits exactly on it.
        Assert.True((plane.transform.position - shopPos).magnitude < away);
        Assert.True(EngineHost.RunUntil(() => plane.transform.position == shopPos, 40));

        // The click must be accepted, and after one frame a plane built from p_stormer must be in
        // the scene.
        Assert.True(ScreenBuilder.Find<dfButton>(_shop, "LeftSelectButton").DoClick());
        EngineHost.RunFrame();
        Assert.Contains(Object.FindObjectsOfType(typeof(WarPlane)).Cast<WarPlane>(), p => p.constructionCfg.id == "p_stormer");
    }
}
