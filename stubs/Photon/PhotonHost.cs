// Host-facing part of the Photon PUN stand-in: other players on other machines, as a test or the host
// plays them in the room this machine is in.
public static class PhotonHost
{
    /// <summary>A remote player joins the local player's room; OnPhotonPlayerConnected follows on the next frame.</summary>
    public static PhotonPlayer AddRemotePlayer(string name)
    {
        return PhotonNetwork.AddRemotePlayer(name);
    }

    /// <summary>A remote player leaves the room; OnPhotonPlayerDisconnected (and OnMasterClientSwitched when it was the master) follows.</summary>
    public static void RemoveRemotePlayer(PhotonPlayer player)
    {
        PhotonNetwork.RemovePlayer(player);
    }
}
