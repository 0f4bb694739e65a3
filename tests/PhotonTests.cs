/*
 * Drives GameplayNetwork against in-process Photon rooms by stepping EngineHost frames. Each test
 * resets the engine, connects, sometimes creates a room, and then advances frames before it
 * asserts. The tests expect callbacks and room changes to arrive on a later frame, not during the
 * call that asks for them. InRoom builds on Connected, so every room test starts from a fresh
 * reset with one room created.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;

// Job "Photon utilities": the game's network layer (GameplayNetwork on PhotonNetworkUtilities) over the
// Photon stand-in's rooms on this machine.
public class PhotonTests
{
    /// <summary>
    /// Resetting first keeps the singleton network from carrying state over from an earlier test.
    /// The connection is offline with no callbacks, and the room helpers here expect one frame to
    /// be enough.
    /// </summary>
    static GameplayNetwork Connected()
    {
        EngineHost.Reset();
        var net = GameplayNetwork.instance;
        net.Connect(true, null, null);
        EngineHost.RunFrame();
        return net;
    }

    /// <summary>
    /// Creates a room with mode "Bombing" and runs one frame so PhotonNetwork.room exists for the
    /// caller. RoomPropertiesAreSetAndRemoved depends on that mode property being there.
    /// </summary>
    static GameplayNetwork InRoom()
    {
        var net = Connected();
        net.CreateGameRoom("Bombing", null, null);
        EngineHost.RunFrame();
        return net;
    }

    /// <summary>
    /// Runs both online and offline: in each case the callbacks must come as connect first, then
    /// lobby, and isOfflineMode must match the flag.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ConnectCallsBackConnectAndLobby(bool forceOffline)
    {
        EngineHost.Reset();
        var net = GameplayNetwork.instance;
        var calls = new List<string>();
        net.Connect(forceOffline, () => calls.Add("connect"), () => calls.Add("lobby"));
        EngineHost.RunFrames(2);
        Assert.Equal(new[] { "connect", "lobby" }, calls);
        Assert.True(net.isConnected);
        Assert.Equal(forceOffline, net.isOfflineMode);
    }

    [Fact]
    public void JoinOrCreateWithNoRoomOpenCreatesOneWithTheMode()
    {
        var net = Connected();
        bool failed = false, joined = false;
        Assert.True(net.JoinOrCreateGameRoom("Bombing", () => joined = true, () => failed = true));
        // A second request made before any frame has run is expected to be refused with false,
        // while the first is still unprocessed.
        Assert.False(net.JoinOrCreateGameRoom("Bombing", null, null));
        // With no room open, the join has to fall back to creating one, and the failure callback
        // must not fire.
        EngineHost.RunFrames(3);
        Assert.False(failed);
        Assert.True(joined);
        // The created room stores the mode as a custom property and lists it for the lobby. The
        // creator becomes master.
        Assert.Equal("Bombing", PhotonNetwork.room.customProperties["mode"]);
        Assert.Contains("mode", PhotonNetwork.room.propertiesListedInLobby);
        Assert.True(net.isMaster);
    }

    [Fact]
    public void CreateGameRoomReportsSuccessOnCreatedRoom()
    {
        var net = Connected();
        bool created = false;
        net.CreateGameRoom("Bombing", () => created = true, null);
        // Success is not reported during the call, only after the next frame.
        Assert.False(created);
        EngineHost.RunFrame();
        Assert.True(created);
    }

    [Fact]
    public void RoomPropertiesAreSetAndRemoved()
    {
        var net = InRoom();
        int changes = 0;
        // The set and the one removal that takes effect must raise exactly two notifications, so
        // the refused second removal raises none.
        net.onRoomPropertiesChanged += () => changes++;
        net.SetRoomProperty("map", "Island");
        // Removal returns true only while the key exists, so a repeat on the same key returns
        // false.
        Assert.True(net.RemoveRoomProperty("mode"));
        Assert.False(net.RemoveRoomProperty("mode"));
        EngineHost.RunFrame();
        Assert.Equal("Island", PhotonNetwork.room.customProperties["map"]);
        Assert.False(PhotonNetwork.room.customProperties.ContainsKey("mode"));
        // Dropping mode also removes it from the lobby-listed keys. The list ends empty because
        // mode was the only listed key.
        Assert.Empty(PhotonNetwork.room.propertiesListedInLobby);
        Assert.Equal(2, changes);
    }

    [Fact]
    public void JoiningSpawnsTheMatchChannelWhenNoneExists()
    {
        var net = Connected();
        var prefab = new GameObject("[system]MatchChannel");
        // The prefab is registered under the path that joining a room is expected to spawn the
        // match channel from.
        EngineHost.RegisterResource("System/Channels/[system]MatchChannel", prefab);
        prefab.AddComponent<PhotonView>();
        prefab.AddComponent<MatchSystemChannel>();
        net.CreateGameRoom("Bombing", null, null);
        EngineHost.RunFrame();
        var channel = MatchSystemChannel.instance;
        Assert.NotNull(channel);
        // The spawned channel is expected to be a scene view, not a view owned by a player.
        Assert.True(channel.GetComponent<PhotonView>().isSceneView);
        // Leaving and re-creating from the leave callback must reuse the channel: the same
        // instance, and exactly one in the scene.
        net.LeaveRoom(() => net.CreateGameRoom("Bombing", null, null));
        EngineHost.RunFrames(2);
        Assert.NotNull(PhotonNetwork.room);
        Assert.Same(channel, MatchSystemChannel.instance);
        Assert.Single(Object.FindObjectsOfType<MatchSystemChannel>());
    }

    [Fact]
    public void BombExplosionRpcReachesTheWeaponWithItsPosition()
    {
        InRoom();
        var manager = new GameObject("bombs");
        EngineHost.RegisterResource("Weapons/ProjectileManagers/bombs", manager);
        manager.AddComponent<ModelsProjectileManager>();
        var plane = new GameObject("plane");
        new GameObject("BombDropper").transform.parent = plane.transform;
        var view = plane.AddComponent<PhotonView>();
        var weapons = plane.AddComponent<WeaponController>();
        // The manager name "bombs" matches the resource registered above. Damage 50 is more than
        // the target's health of 40.
        weapons.SetWeapon(WeaponSlot.Bomb, new ProjectileWeaponCfg { weaponClass = WeaponClass.Bomb, damage = 50, projectileExplosionRadius = 2, projectileMangerPrefab = "bombs" });
        weapons.ownerPlayer = null;
        var target = new GameObject("target");
        target.transform.position = new Vector3(10, 0, 0);
        target.AddComponent<BoxCollider>();
        target.AddComponent<PhotonView>();
        var destructible = target.AddComponent<Destructible>();
        // Health 40 with every multiplier at 1, so one 50-damage hit is enough to destroy it.
        destructible.Init(40, new[] { 1f, 1f, 1f });
        // The explosion point is the target's own position. The assertion follows with no frame
        // run, so the test expects the RPC to take effect within the call.
        view.RPC("ProjectileExplodeRPC", PhotonTargets.All, (int)WeaponSlot.Bomb, 1, new Vector3(10, 0, 0));
        Assert.True(destructible.isDestructed);
    }

    [Fact]
    public void LeaveRoomCallsBackAndPlayerLeavingIsReported()
    {
        var net = InRoom();
        var gone = new List<int>();
        net.onPlayerDisconnected += p => gone.Add(p.ID);
        // A remote player who joins and leaves must be reported once, by ID, through
        // onPlayerDisconnected.
        var remote = PhotonHost.AddRemotePlayer("Ann");
        PhotonHost.RemoveRemotePlayer(remote);
        bool left = false;
        net.LeaveRoom(() => left = true);
        EngineHost.RunFrame();
        Assert.Equal(new[] { remote.ID }, gone);
        Assert.True(left);
        // After one frame the leave callback has run and no room remains.
        Assert.Null(PhotonNetwork.room);
    }
}
