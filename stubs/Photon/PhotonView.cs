// Stand-in for Photon PUN 1.x: PhotonView, Photon.MonoBehaviour, PhotonMessageInfo and PhotonStream.
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
    /// <summary>The base PUN gives networked scripts.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
    }
}

/// <summary>
/// Marks an object as networked. A view with owner 0 belongs to the room (scene view) and is the
/// master client's to control.
/// </summary>
public class PhotonView : Photon.MonoBehaviour
{
    public int ownerId;
    public int group;
    public Component observed;
    public int viewID;
    public object[] instantiationData;

    public bool isSceneView
    {
        get { return ownerId == 0; }
    }

    public PhotonPlayer owner
    {
        get { return PhotonPlayer.Find(ownerId); }
    }

    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (isSceneView && PhotonNetwork.isMasterClient); }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters);
    }

    public override string ToString()
    {
        return string.Format("View ({0}) {1} (scene: {2})", viewID, name, isSceneView);
    }
}

public struct PhotonMessageInfo
{
}

/// <summary>The values an observed component writes for the other players, or reads from the owner.</summary>
public class PhotonStream
{
    readonly List<object> _data;
    int _readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        _data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; private set; }


    public int Count
    {
        get { return _data.Count; }
    }

    public void SendNext(object obj)
    {
        if (!isWriting)
        {
            Debug.LogError("Error: you cannot write/send to a stream that is being read!");
            return;
        }
        _data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (isWriting)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return _data[_readIndex++];
    }

    public object[] ToArray()
    {
        return _data.ToArray();
    }
}
