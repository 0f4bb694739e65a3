using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using ZenriRo;

// Job "Photon utilities": the game's network layer (PhotonNetworkUtilities) over the Photon stand-in's
// rooms on this machine.
public class PhotonTests
{
    static PhotonNetworkUtilities Connected()
    {
        EngineHost.Reset();
        var net = new GameObject("net").AddComponent<PhotonNetworkUtilities>();
        net.Connect(true, null, null);
        EngineHost.RunFrame();
        return net;
    }

    static PhotonNetworkUtilities InRoom()
    {
        var net = Connected();
        net.CreateRoom(new ExitGames.Client.Photon.Hashtable { { "mode", "Bombing" } }, new[] { "mode" });
        EngineHost.RunFrame();
        return net;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ConnectCallsBackConnectAndLobby(bool forceOffline)
    {
        EngineHost.Reset();
        var net = new GameObject("net").AddComponent<PhotonNetworkUtilities>();
        var calls = new List<string>();
        net.Connect(forceOffline, () => calls.Add("connect"), () => calls.Add("lobby"));
        EngineHost.RunFrames(2);
        Assert.Equal(new[] { "connect", "lobby" }, calls);
        Assert.True(net.isConnected);
        Assert.Equal(forceOffline, net.isOfflineMode);
    }

    [Fact]
    public void RoomPropertiesAreSetAndRemoved()
    {
        var net = InRoom();
        int changes = 0;
        net.onRoomPropertiesChanged += () => changes++;
        net.SetRoomProperty("map", "Island");
        Assert.True(net.RemoveRoomProperty("mode"));
        Assert.False(net.RemoveRoomProperty("mode"));
        EngineHost.RunFrame();
        Assert.Equal("Island", PhotonNetwork.room.customProperties["map"]);
        Assert.False(PhotonNetwork.room.customProperties.ContainsKey("mode"));
        Assert.Empty(PhotonNetwork.room.propertiesListedInLobby);
        Assert.Equal(2, changes);
    }

    [Fact]
    public void LeaveRoomCallsBackAndPlayerLeavingIsReported()
    {
        var net = InRoom();
        var gone = new List<int>();
        net.onPlayerDisconnected += p => gone.Add(p.ID);
        var remote = PhotonHost.AddRemotePlayer("Ann");
        PhotonHost.RemoveRemotePlayer(remote);
        bool left = false;
        net.LeaveRoom(() => left = true);
        EngineHost.RunFrame();
        Assert.Equal(new[] { remote.ID }, gone);
        Assert.True(left);
        Assert.Null(PhotonNetwork.room);
    }
}
