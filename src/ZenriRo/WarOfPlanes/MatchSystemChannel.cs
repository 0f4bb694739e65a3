/*
 * Carries match setup between clients as a round trip of events. A client calls
 * SendPlayerRegisterRequest; on the master, RegisterPlayerRequestRPC raises
 * registerPlayerRequestEvent, and its handler answers through SendPlayerRegistered. Every client
 * then gets playerRegisteredEvent, with isMe and isBot worked out from its own player id. The
 * static instance and the static created/destroyed events let other code find the channel without
 * holding a reference to it.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// The match's network channel, on the room's scene object "System/Channels/[system]MatchChannel"
    /// (with a PhotonView): register requests go to the master, its answers, removals and the start
    /// on a map go to everyone, the sender included. It lives through level loads until
    /// DestroyChannel.
    /// </summary>
    public class MatchSystemChannel : MonoBehaviour
    {
        public class RegisterPlayerRequestInfo
        {
            public string playerName;
            public string playerPlaneCfg;
            /// <summary>
            /// ';'-separated upgrade ids.
            /// </summary>
            public string playerPlaneUpgradesCfg;
            /// <summary>
            /// Filled on receipt from the sender; 0 (a bot) when the master asks for itself.
            /// </summary>
            public int ownerPhotonId;
        }

        public class RegisterPlayerAnswerInfo
        {
            public int playerId;
            public int photonId;
            public int playerTeamId;
            public string playerName;
            public string playerPlaneCfg;
            public string playerPlaneUpgradesCfg;
            public string botCfg;
            /// <summary>
            /// Computed on each client: the player belongs to this client / to no client.
            /// </summary>
            public bool isMe;
            public bool isBot;
        }

        /// <summary>
        /// Set by the latest Awake, so a second channel replaces the first here; only the channel
        /// it points to clears it.
        /// </summary>
        public static MatchSystemChannel instance { get; private set; }

        public static event Action<MatchSystemChannel> channelCreatedEvent;
        public static event Action<MatchSystemChannel> channelDestroyedEvent;

        public event Action<MatchSystemChannel, RegisterPlayerRequestInfo> registerPlayerRequestEvent;
        public event Action<MatchSystemChannel, RegisterPlayerAnswerInfo> playerRegisteredEvent;
        public event Action<MatchSystemChannel, int> playerRemovedEvent;
        public event Action<MatchSystemChannel, string> startGameOnMapEvent;

        private PhotonView _photonView;

        void Awake()
        {
            instance = this;
            _photonView = GetComponent<PhotonView>();
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Announced in Start, once the view can send.
        /// </summary>
        void Start()
        {
            if (channelCreatedEvent != null)
            {
                channelCreatedEvent(this);
            }
        }

        void OnDestroy()
        {
            // Without this check, destroying an older channel after a newer one's Awake would null
            // out the newer reference.
            if (instance == this)
            {
                instance = null;
            }
            if (channelDestroyedEvent != null)
            {
                channelDestroyedEvent(this);
            }
        }

        /// <summary>
        /// Works offline too: the channel is only removed here.
        /// </summary>
        public static void DestroyChannel()
        {
            if (instance != null)
            {
                // Destroy is deferred to the end of the frame, so instance is cleared at once
                // below. OnDestroy then finds instance already null and only raises
                // channelDestroyedEvent.
                Destroy(instance.gameObject);
                instance = null;
            }
        }

        public void SendPlayerRegisterRequest(RegisterPlayerRequestInfo request)
        {
            // The argument order must match the RegisterPlayerRequestRPC parameters, with the
            // sender's own player id first. Changing either side alone breaks the call.
            _photonView.RPC("RegisterPlayerRequestRPC", PhotonTargets.MasterClient, PhotonNetwork.player.ID,
                request.playerName, request.playerPlaneCfg, request.playerPlaneUpgradesCfg);
        }

        public void SendPlayerRegistered(RegisterPlayerRequestInfo request, int playerId, int teamId, string botCfgId)
        {
            // A null bot id is sent as an empty string, so receivers get "" for a player with no
            // bot config. The order matches the PlayerRegisteredRPC parameters.
            _photonView.RPC("PlayerRegisteredRPC", PhotonTargets.All, playerId, request.ownerPhotonId, teamId,
                request.playerName, request.playerPlaneCfg, request.playerPlaneUpgradesCfg, botCfgId ?? string.Empty);
        }

        public void SendRemovePlayer(int playerId)
        {
            _photonView.RPC("RemovePlayerRPC", PhotonTargets.All, playerId);
        }

        public void SendStartGameOnMap(string sceneName)
        {
            // Because the sender receives the call too, it starts the map through
            // startGameOnMapEvent like every other client, not through a separate path.
            _photonView.RPC("StartGameOnMapRPC", PhotonTargets.All, sceneName);
        }

        [RPC]
        void RegisterPlayerRequestRPC(int senderId, string playerName, string planeCfg, string upgradesCfg)
        {
            // A call that arrives while nobody is subscribed is dropped; it is neither queued nor
            // replayed later.
            if (registerPlayerRequestEvent != null)
            {
                registerPlayerRequestEvent(this, new RegisterPlayerRequestInfo() { ownerPhotonId = senderId, playerName = playerName, playerPlaneCfg = planeCfg, playerPlaneUpgradesCfg = upgradesCfg });
            }
        }

        [RPC]
        void PlayerRegisteredRPC(int playerId, int photonId, int teamId, string playerName, string planeCfg, string upgradesCfg, string botCfg)
        {
            if (playerRegisteredEvent != null)
            {
                playerRegisteredEvent(this, new RegisterPlayerAnswerInfo()
                {
                    playerId = playerId,
                    photonId = photonId,
                    playerTeamId = teamId,
                    playerName = playerName,
                    playerPlaneCfg = planeCfg,
                    playerPlaneUpgradesCfg = upgradesCfg,
                    botCfg = botCfg,
                    isMe = photonId == PhotonNetwork.player.ID,
                    // Same rule as Player.isBot.
                    isBot = photonId <= 0
                });
            }
        }

        [RPC]
        void RemovePlayerRPC(int playerId)
        {
            if (playerRemovedEvent != null)
            {
                playerRemovedEvent(this, playerId);
            }
        }

        [RPC]
        void StartGameOnMapRPC(string sceneName)
        {
            // Subscribers get only the scene name; loading that scene is left to them.
            if (startGameOnMapEvent != null)
            {
                startGameOnMapEvent(this, sceneName);
            }
        }
    }
}
