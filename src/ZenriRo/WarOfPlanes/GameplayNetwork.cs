/*
 * Handles Photon rooms for game modes through a lazily created singleton that persists across
 * scene loads. A room request stores its mode name as a room property, also listed for the lobby,
 * together with success and failure callbacks. It then creates a room or tries a random one
 * filtered by that property, and only one request may be pending at a time. A failed random join
 * falls back to creating a room with the same properties and callbacks. The Photon overrides fire
 * the stored callback and clear the request, and joining a room spawns the match channel when none
 * exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class GameplayNetwork : PhotonNetworkUtilities
    {
        /// <summary>
        /// First access creates a GameObject kept across scene loads and attaches this component to
        /// it; later accesses return that component.
        /// </summary>
        public static GameplayNetwork instance
        {
            get
            {
                if (_instance == null)
                {
                    var gameplayNetworkObjet = new GameObject("[system]GameplayNetwork");
                    DontDestroyOnLoad(gameplayNetworkObjet);
                    _instance = gameplayNetworkObjet.AddComponent<GameplayNetwork>();
                    _instance.version = "0.3";
                }
                return _instance;
            }
        }

        static string gameModePropertyName = "mode";

        /// <summary>
        /// One pending room request: its callbacks, the room properties, and the names of the
        /// properties listed in the lobby.
        /// </summary>
        class RoomJoinCreationInfo
        {
            public Action onSuccess;
            public Action onFail;
            public ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
            public List<string> lobbyProperties = new List<string>();
        }

        RoomJoinCreationInfo _roomCreationInfo;
        RoomJoinCreationInfo _roomJoinInfo;

        static GameplayNetwork _instance;

        /// <summary>
        /// Returns false, without calling either callback, while a create or join is still pending.
        /// </summary>
        public bool CreateGameRoom(string gameModeName, Action onSuccess, Action onFail)
        {
            if (_roomCreationInfo != null || _roomJoinInfo != null)
            {
                return false;
            }
            _roomCreationInfo = new RoomJoinCreationInfo();
            _roomCreationInfo.properties.Add(GameplayNetwork.gameModePropertyName, gameModeName);
            _roomCreationInfo.lobbyProperties.Add(GameplayNetwork.gameModePropertyName);
            _roomCreationInfo.onSuccess = onSuccess;
            _roomCreationInfo.onFail = onFail;
            StartRoomCreation();
            return true;
        }

        public bool JoinOrCreateGameRoom(string gameModeName, Action onSuccess, Action onFail)
        {
            if (_roomCreationInfo != null || _roomJoinInfo != null)
            {
                return false;
            }
            _roomJoinInfo = new RoomJoinCreationInfo();
            _roomJoinInfo.properties.Add(GameplayNetwork.gameModePropertyName, gameModeName);
            _roomJoinInfo.lobbyProperties.Add(GameplayNetwork.gameModePropertyName);
            _roomJoinInfo.onSuccess = onSuccess;
            // The fallback turns the join into a creation with the same properties and the
            // caller's own callbacks. It reads _roomJoinInfo, so it must run before the join
            // request is cleared.
            _roomJoinInfo.onFail = () =>
            {
                _roomCreationInfo = new RoomJoinCreationInfo();
                _roomCreationInfo.properties = _roomJoinInfo.properties;
                _roomCreationInfo.lobbyProperties = _roomJoinInfo.lobbyProperties;
                _roomCreationInfo.onSuccess = onSuccess;
                _roomCreationInfo.onFail = onFail;
                StartRoomCreation();
            }
            ;
            EnterRandomRoom(_roomJoinInfo.properties);

            return true;
        }

        /// <summary>
        /// Drops any pending request so a later create or join is accepted; the dropped callbacks
        /// never run.
        /// </summary>
        public override void LeaveRoom(Action onLeave)
        {
            _roomJoinInfo = null;
            _roomCreationInfo = null;
            base.LeaveRoom(onLeave);
        }

        void StartRoomCreation()
        {
            if (_roomCreationInfo == null)
                return;

            CreateRoom(_roomCreationInfo.properties, _roomCreationInfo.lobbyProperties.ToArray());
        }

        void SpawnMatchChannel()
        {
            PhotonNetwork.InstantiateSceneObject("System/Channels/[system]MatchChannel", Vector3.zero, Quaternion.identity, 0, null);
        }

        /// <summary>
        /// Sets the mode property, which random joins here match against, to null on the current
        /// room. Outside a room it does nothing.
        /// </summary>
        public void RoomGameStarted()
        {
            if (PhotonNetwork.room != null)
                SetRoomProperty(gameModePropertyName, null);
        }

        protected override void OnPhotonCreateRoomFailed()
        {
            base.OnPhotonCreateRoomFailed();
            if (_roomCreationInfo != null && _roomCreationInfo.onFail != null)
            {
                _roomCreationInfo.onFail();
            }
            _roomCreationInfo = null;
        }

        protected override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
            if (_roomCreationInfo != null && _roomCreationInfo.onSuccess != null)
            {
                _roomCreationInfo.onSuccess();
            }
            _roomCreationInfo = null;
        }

        protected override void OnPhotonJoinRoomFailed()
        {
            base.OnPhotonJoinRoomFailed();
            if (_roomJoinInfo != null && _roomJoinInfo.onFail != null)
            {
                _roomJoinInfo.onFail();
            }
            _roomJoinInfo = null;
        }

        /// <summary>
        /// onFail runs before _roomJoinInfo is cleared. For JoinOrCreateGameRoom it starts the
        /// fallback creation, which then holds _roomCreationInfo.
        /// </summary>
        protected override void OnPhotonRandomJoinFailed()
        {
            base.OnPhotonRandomJoinFailed();
            if (_roomJoinInfo != null && _roomJoinInfo.onFail != null)
            {
                _roomJoinInfo.onFail();
            }
            _roomJoinInfo = null;
        }

        /// <summary>
        /// The match channel is spawned only when MatchSystemChannel has no instance yet, and
        /// before the caller's success callback runs.
        /// </summary>
        protected override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
            if (MatchSystemChannel.instance == null)
            {
                SpawnMatchChannel();
            }

            if (_roomJoinInfo != null && _roomJoinInfo.onSuccess != null)
            {
                _roomJoinInfo.onSuccess();
            }
            _roomJoinInfo = null;
        }
    }
}
