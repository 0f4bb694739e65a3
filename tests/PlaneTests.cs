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
        flight.SetNewDirection(Vector3.up);
        EngineHost.RunFrames(20);
        Assert.True(flight.GetGurrentDirection().y > 0.99f);
        Assert.True(plane.transform.position.y > 33);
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
        plane.transform.position = new Vector3(1, 30, 0);
        var flight = plane.AddComponent<PlaneController>();

        EngineHost.RunFrames(40);
        Assert.True(flight.GetGurrentDirection().x < 0);
    }

    [Fact]
    public void PrototypeGunsAndBombsWinTheMission()
    {
        EngineHost.Reset();
        EngineHost.levelNames.Add("Proto");
        var plane = new GameObject("plane");
        plane.transform.position = new Vector3(0, 10, 0);
        var gun = new GameObject("gun").AddComponent<SimpleMachineGun>();
        gun.transform.parent = plane.transform;
        gun.transform.localPosition = Vector3.zero;
        gun._damage = 10; gun._reloadTime = 0.1f; gun.rangeOfGun = 30; gun.spreadAngle = 0;
        var plane2 = Target("plane2", new Vector3(0, 10, 10), 25);

        var bombPrefab = new GameObject("bomb");
        bombPrefab.AddComponent<SphereCollider>();
        bombPrefab.AddComponent<BombObject>();
        EngineHost.RegisterResource("bomb", bombPrefab);
        var dropper = new GameObject("dropper").AddComponent<BombDropper>();
        dropper.transform.parent = plane.transform;
        dropper.transform.localPosition = Vector3.zero;
        dropper._bombPrefab = bombPrefab; dropper._reloadTime = 0.1f; dropper._rateOfFire = 1; dropper._safeTimeForBomb = 0.2f;
        var bunker = Target("bunker", new Vector3(0, 0, 0), 100);

        var win = new GameObject("mission").AddComponent<WinConditionChecker>();
        win.objectsToDestroyPrimary = new[] { plane2.gameObject, bunker.gameObject };
        win.objectsToDestroySecondary = win.objectsToDestroyPrimary;
        win.planeToSave = plane;
        win.objectsToSave = new[] { plane };

        gun.Enable(true);
        Assert.True(EngineHost.RunUntil(() => !plane2.gameObject.activeSelf, 40));
        Assert.True(bunker.gameObject.activeSelf);
        gun.Enable(false);
        dropper.Enable(true);
        Assert.True(EngineHost.RunUntil(() => !bunker.gameObject.activeSelf, 60));

        EngineHost.QueueButton("WIN!");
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
        ai._chanceToSelectPlaneAboveGroung = 1;
        ai._chanceToShoot = 1;
        ai._distanceToReactPlanes = ai._distanceToShoot = 1000;
        ai._lostDistance = 10000;

        Assert.True(EngineHost.RunUntil(() => gun.IsEnabled(), 100));
        Vector3 toEnemy = (enemy.transform.position - plane.transform.position).normalized;
        Assert.True(Vector3.Dot(flight.GetGurrentDirection(), toEnemy) > 0);
    }
}
