// Stand-in for Photon PUN 1.x: PhotonPlayer, RoomInfo and Room, kept in memory on this machine.
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string name;
    public readonly bool isLocal;
    public Hashtable customProperties { get; private set; }

    internal PhotonPlayer(bool isLocal, int id, string name)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name;
        customProperties = new Hashtable();
    }

    public bool isMasterClient
    {
        get { return PhotonNetwork.masterClient == this; }
    }

    /// <summary>Merges the properties (null removes a key); the room hears of it through OnPhotonPlayerPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        customProperties.MergeAndStripNulls(propertiesToSet);
        PhotonNetwork.SendLater("OnPhotonPlayerPropertiesChanged", this);
    }

    public static PhotonPlayer Find(int ID)
    {
        foreach (var player in PhotonNetwork.playerList)
            if (player.ID == ID)
                return player;
        return null;
    }

    public override string ToString()
    {
        return "#" + ID.ToString("00") + " '" + name + "'";
    }
}

public class RoomInfo
{
    public string name { get; protected set; }
    public bool open = true;
    public bool visible = true;
    public int maxPlayers;
    public Hashtable customProperties { get; protected set; }

    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    public int playerCount
    {
        get { return players.Count; }
    }
}

public class Room : RoomInfo
{
    internal int _lastActorId;

    public string[] propertiesListedInLobby { get; private set; }

    internal Room(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable properties, string[] lobbyProperties)
    {
        name = roomName;
        visible = isVisible;
        open = isOpen;
        this.maxPlayers = maxPlayers;
        customProperties = new Hashtable();
        if (properties != null)
            customProperties.MergeAndStripNulls(properties);
        propertiesListedInLobby = lobbyProperties ?? new string[0];
    }

    /// <summary>The player with the lowest actor number is the master client, as on the Photon server.</summary>
    internal PhotonPlayer master
    {
        get
        {
            PhotonPlayer result = null;
            foreach (var player in players)
                if (result == null || player.ID < result.ID)
                    result = player;
            return result;
        }
    }

    internal bool Matches(Hashtable expected, int expectedMaxPlayers)
    {
        if (!open || !visible || (maxPlayers > 0 && players.Count >= maxPlayers))
            return false;
        if (expectedMaxPlayers > 0 && maxPlayers != expectedMaxPlayers)
            return false;
        if (expected != null)
            foreach (var entry in expected)
                if (!Equals(customProperties[entry.Key], entry.Value))
                    return false;
        return true;
    }

    /// <summary>Merges the properties (null removes a key); everyone hears of it through OnPhotonCustomRoomPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        customProperties.MergeAndStripNulls(propertiesToSet);
        PhotonNetwork.SendLater("OnPhotonCustomRoomPropertiesChanged");
    }

    public void SetPropertiesListedInLobby(string[] propsListedInLobby)
    {
        propertiesListedInLobby = propsListedInLobby ?? new string[0];
    }

    public override string ToString()
    {
        return "Room: '" + name + "' " + (visible ? "visible" : "hidden") + "," + (open ? "open" : "closed") + " " + maxPlayers + " max. customProps: " + customProperties.Count;
    }
}
