// Stand-in for Photon PUN 1.x (Exit Games): the small types the game names (Hashtable, enums, PingCloudRegions).
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer answers null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int x) : base(x) { }

        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        /// <summary>Copies the given entries over these and drops the keys set to null, as PUN does for properties.</summary>
        internal void MergeAndStripNulls(Hashtable changes)
        {
            foreach (var entry in changes)
            {
                if (entry.Value == null)
                    Remove(entry.Key);
                else
                    base[entry.Key] = entry.Value;
            }
        }
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

public enum MatchmakingMode { FillRoom = 0, SerialMatching = 1, RandomMatching = 2 }

public enum DisconnectCause
{
    ExceptionOnConnect = 1023, SecurityExceptionOnConnect = 1022, TimeoutDisconnect = 1040,
    InternalReceiveException = 1039, DisconnectByServer = 2041, DisconnectByServerLogic = 2042,
    DisconnectByServerUserLimit = 1042, Exception = 1026, InvalidRegion = 32756, MaxCcuReached = 32757
}

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4 }

/// <summary>
/// PUN pings the cloud regions to pick the closest; no region server is reachable from here, so
/// none is ever picked.
/// </summary>
public class PingCloudRegions : MonoBehaviour
{
    public static CloudRegionCode closestRegion = CloudRegionCode.none;
}
