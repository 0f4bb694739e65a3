/*
 * Wraps Photon networking in a MonoBehaviour that Photon messages directly and that re-raises each
 * of its callbacks as a C# event. Connect, Disconnect and LeaveRoom take one-shot callbacks and
 * park them in the _temp fields. The matching Photon callback (OnConnectedToPhoton, OnJoinedLobby,
 * OnDisconnectedFromPhoton, OnLeftRoom) raises its public event, then runs and clears the parked
 * callback. When no network round trip is needed, the callback runs at once instead. The room
 * helpers edit the current room's custom properties and its lobby-visible key list, so they need a
 * joined room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ZenriRo;
using UnityEngine;

#pragma warning disable 0168 // the variable is declared but never used
#pragma warning disable 0219 // the variable is assigned to, but the value is never used


namespace ZenriRo
{
	public class PhotonNetworkUtilities : MonoBehaviour
	{
		/// <summary>
		/// Every event starts with an empty delegate, so the callbacks below raise them without a
		/// null check even when nothing has subscribed.
		/// </summary>
		public event Action onConnected = delegate {};    
		public event Action onDisconnected = delegate {};
		public event Action<DisconnectCause> onConnectionError = delegate {};
		
		public event Action onLobbyEnter = delegate {};
		public event Action onLobbyExit = delegate {};
		public event Action onRoomsListUpdated = delegate {};
		
		public event Action onRoomJoin = delegate {};
		public event Action onRoomExit = delegate {};
		public event Action onRoomCreated = delegate {};
		public event Action onRoomJoinFail = delegate {};
		public event Action onRoomCreateFail = delegate {};
		public event Action onRoomPropertiesChanged = delegate {};
		
		public event Action<PhotonPlayer> onPlayerConnected = delegate {};
		public event Action<PhotonPlayer> onPlayerDisconnected = delegate {};
		public event Action<PhotonPlayer> onNewMasterPlayer = delegate {};
		public event Action<PhotonPlayer> onPlayerPropertiesChanged = delegate {};
		
		public event Action onUpdatedFriendList = delegate {};
		
		/// <summary>
		/// Passed to ConnectToBestCloudServer as the game version; Photon only matches clients that
		/// connect with the same version string.
		/// </summary>
		public string version = "1.0";

		/// <summary>
		/// One-shot callbacks that start null, are null-checked before use and are cleared by the
		/// Photon callback that consumes them.
		/// </summary>
		public event Action _tempOnRoomExit = null;
		public event Action _tempOnConnect = null;
		public event Action _tempOnJoinLobby = null;
		public event Action _tempOnDisconnect = null;

		
		public bool isConnected
		{
			get
			{
				return PhotonNetwork.connected;
			}
		}
		
		public bool isOfflineMode
		{
			get
			{
				return PhotonNetwork.offlineMode;
			}
		}
		
		public bool isMaster
		{
			get
			{
				return PhotonNetwork.isMasterClient;
			}
		}

		/// <summary>
		/// Registers this GameObject in PhotonNetwork.SendMonoMessageTargets, creating the set on
		/// first use, so Photon delivers its named callbacks below to this component. Automatic
		/// cleanup of player objects is turned off globally here, which is why Disconnect and
		/// LeaveRoom call CleanUpInstantiationList themselves.
		/// </summary>
		void Awake()
		{
			PhotonNetwork.autoCleanUpPlayerObjects = false;
			
			if (PhotonNetwork.SendMonoMessageTargets == null)
			{
				PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
			}
			
			PhotonNetwork.SendMonoMessageTargets.Add(gameObject);
		}
		
		/// <summary>
		/// Unregisters the GameObject so Photon no longer targets it once it is destroyed.
		/// </summary>
		protected virtual  void OnDestroy()
		{
			PhotonNetwork.SendMonoMessageTargets.Remove(gameObject);
		}

		// Use this for initialization
		void Start () 
		{
		}
		
		/// <summary>
		/// Four cases. Online and not yet connected, or still in offline mode: the callbacks are
		/// parked and the client connects to the best cloud region. Already connected online: both
		/// callbacks run now. Offline requested or no internet while already offline: both run now.
		/// Otherwise the callbacks are parked and offline mode is switched on. Example:
		/// forceOffline false, network reachable, connected, offlineMode false, so onConnect and
		/// then onJoinLobby run before Connect returns. A second Connect before the first finishes
		/// overwrites the parked callbacks.
		/// </summary>
		public void Connect(bool forceOffline, Action onConnect, Action onJoinLobby)
		{
			// Null callbacks become no-ops on the immediate paths; the parked fields keep the raw
			// values, which the handlers null-check.
			var actionConnect = onConnect ?? delegate {};
			var actionJoinLobby = onJoinLobby ?? delegate {};

			if (!forceOffline && Application.internetReachability != NetworkReachability.NotReachable)
			{
				if (isOfflineMode || !isConnected)
				{
					_tempOnConnect = onConnect;
					_tempOnJoinLobby = onJoinLobby;			
						
					PhotonNetwork.offlineMode = false;
					PhotonNetwork.ConnectToBestCloudServer(version);
				}
				else
				{
					actionConnect();
					actionJoinLobby();
				}
			}
			else
			{
				if (isOfflineMode)
				{
					actionConnect();
					actionJoinLobby();
				}
				else
				{
					_tempOnConnect = onConnect;
					_tempOnJoinLobby = onJoinLobby;
					// No network call is made here; the parked callbacks wait for
					// OnConnectedToPhoton, which in offline mode runs the lobby callback as well.
					PhotonNetwork.offlineMode = true;
				}
			}
		}
		
		public void Disconnect(Action onDisconnect)
		{
			// Parked connect and lobby callbacks are dropped first, so a connection still in
			// progress cannot fire them after the caller asked to disconnect.
			_tempOnConnect = null;
			_tempOnJoinLobby = null;
			
			if(isConnected)
			{	
				// In offline mode the room is left explicitly first, which raises OnLeftRoom and
				// runs any parked room-exit callbacks.
				if(isOfflineMode && PhotonNetwork.room != null)
				{
					PhotonNetwork.LeaveRoom();
				}
				
				// Parked before calling Disconnect, so the handler is already in place if the
				// disconnect is reported during the call.
				_tempOnDisconnect = onDisconnect;
				PhotonNetwork.Disconnect();
				
				// Awake turned automatic cleanup off, so the instantiation list is cleared here by
				// hand.
				if(!PhotonNetwork.autoCleanUpPlayerObjects)
				{
					PhotonNetwork.CleanUpInstantiationList();
				}
			}
			else
			{
				if(onDisconnect != null)
					onDisconnect();
			}
		}
		
		/// <summary>
		/// Looks the ID up among the other players only; an unknown ID, or the local player's own
		/// ID, does nothing.
		/// </summary>
		public void KickPlayer(int photonPlayerId)
		{
			PhotonPlayer playerToKick = null;
			
			foreach(var player in PhotonNetwork.otherPlayers)
			{
				if(player.ID == photonPlayerId)
				{
					playerToKick = player;
					break;
				}
			}
			
			if(playerToKick != null)
			{
				PhotonNetwork.CloseConnection(playerToKick);
			}
		}
		
		public void EnterRandomRoom(ExitGames.Client.Photon.Hashtable properties)
		{
			// An expected max-player value of 0 accepts rooms of any size; only the given custom
			// properties filter the match.
			PhotonNetwork.JoinRandomRoom(properties, 0, MatchmakingMode.SerialMatching);
		}
		
		public void CreateRoom(ExitGames.Client.Photon.Hashtable properties, string[] lobbyProps)
		{
			// A null name lets the server generate one; the room is visible and open with up to 16
			// players, and lobbyProps names the custom keys shown in the lobby list.
			PhotonNetwork.CreateRoom (null, true, true, 16, properties, lobbyProps);
		}
		
		public virtual void LeaveRoom(Action onLeave)
		{
			// With no room the callback runs at once; otherwise it waits for OnLeftRoom.
			if(PhotonNetwork.room != null)
			{
				if(!PhotonNetwork.autoCleanUpPlayerObjects)
				{
					PhotonNetwork.CleanUpInstantiationList();
				}
				
				if(onLeave != null)
				{
					// Appended rather than assigned, so several pending LeaveRoom callers are all
					// notified on OnLeftRoom; before leaving, as offline mode reports it at once.
					_tempOnRoomExit += onLeave;
				}
				
				PhotonNetwork.LeaveRoom();
			}
			else
			{
				if(onLeave != null)
				{
					onLeave();
				}
			}
		}
		
		public bool RemoveRoomProperty(string propertyName)
		{
			// Needs a joined room, because PhotonNetwork.room is read without a null check.
			// Setting the key to null asks Photon to delete the property, and the key is then
			// dropped from the lobby list. Returns false with no call when the key is not in the
			// local copy of the room's properties.
			if(PhotonNetwork.room.customProperties.ContainsKey(propertyName))
			{
				PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(1){{propertyName, null}});
				HideRoomPropertyFromLobby(propertyName);
				return true;
			}
			
			return false;
		}
		
		public bool HideRoomPropertyFromLobby(string propertyName)
		{
			// Rebuilds the lobby list without propertyName and sends it even when the name was not
			// in it; the result tells whether it was. An empty list returns false without sending
			// anything.
			if(PhotonNetwork.room.propertiesListedInLobby.Length > 0)
			{
				bool result = false;
				List<string> props = new List<string>();
				foreach(var prop in PhotonNetwork.room.propertiesListedInLobby)
				{
					if(prop != propertyName)
						props.Add(prop);
					else
						result = true;
				}
				PhotonNetwork.room.SetPropertiesListedInLobby(props.ToArray());
				return result;
			}
			
			return false;
		}

		public void SetRoomProperty(string propertyName, object propertyValue)
		{
			// Sends only this one key; Photon leaves the room's other custom properties as they
			// are.
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(1){{propertyName, propertyValue}});
		}
	
		public void ShowRoomPropertyInLobby(string propertyName)
		{
			List<string> info = new List<string>(PhotonNetwork.room.propertiesListedInLobby);
			// Adds the key only once; a name already listed returns without sending anything.
			if(info.Contains(propertyName))
				return;
			
			info.Add(propertyName);
			PhotonNetwork.room.SetPropertiesListedInLobby(info.ToArray());
		}
		
		
		//	PHOTON NETWORK   CALLBACKS 
		protected virtual void OnConnectedToPhoton()
		{
			// Photon calls these methods by name on the targets registered in Awake, and each one
			// logs and raises its matching event. Here the parked connect callback runs once and
			// is cleared. In offline mode the lobby callback also runs here, so Connect's offline
			// path still completes both callbacks.
			Debug.Log("OnConnectedToPhoton PingCloudRegions.closestRegion=" + PingCloudRegions.closestRegion);
			onConnected();
			
			if(_tempOnConnect != null)
			{
				_tempOnConnect();
			}
			_tempOnConnect = null;

			if(isOfflineMode) 
			{
				if(_tempOnJoinLobby != null)
				{
					_tempOnJoinLobby();
				}
				_tempOnJoinLobby = null;
			}
		}
		
		protected virtual void OnLeftRoom()
		{
			Debug.Log("OnLeftRoom");
			onRoomExit();
			
			if(_tempOnRoomExit != null)
			{
				// The whole invocation list built up by LeaveRoom runs, then it is cleared so the
				// next leave starts empty.
				_tempOnRoomExit();
			}
			_tempOnRoomExit = null;
		}
		
		protected virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
		{
			Debug.Log("OnMasterClientSwitched " + newMasterClient.ID);
			onNewMasterPlayer(newMasterClient);
		}
		
		protected virtual void OnPhotonCreateRoomFailed()
		{
			Debug.Log("OnPhotonCreateRoomFailed");
			onRoomCreateFail();
		}
		
		protected virtual void OnPhotonJoinRoomFailed()
		{
			Debug.Log("OnPhotonJoinRoomFailed");
			onRoomJoinFail();
		}
		
		protected virtual void OnCreatedRoom()
		{
			Debug.Log("OnCreatedRoom");
			onRoomCreated();
		}
		
		protected virtual void OnJoinedLobby()
		{
			Debug.Log("OnJoinedLobby");
			onLobbyEnter();
			
			// When online, Connect's lobby callback runs here, after OnConnectedToPhoton has
			// already run the connect callback.
			if(_tempOnJoinLobby != null)
			{
				_tempOnJoinLobby();
			}
			_tempOnJoinLobby = null;
		}
		
		protected virtual void OnLeftLobby()
		{
			Debug.Log("OnLeftLobby");
			onLobbyExit();
		}
		
		protected virtual void OnDisconnectedFromPhoton()
		{
			Debug.Log("OnDisconnectedFromPhoton");
			onDisconnected();
			
			// Runs and clears the callback parked by Disconnect, after the public event.
			if(_tempOnDisconnect != null)
			{
				_tempOnDisconnect();
			}
			_tempOnDisconnect = null;
		}
		
		protected virtual void OnConnectionFail(DisconnectCause cause)
		{
			Debug.LogWarning("OnConnectionFail " + cause);
			// Both connection failures end in onConnectionError. Parked connect and lobby
			// callbacks are not cleared here; they stay until the next Connect or Disconnect
			// replaces or clears them.
			onConnectionError(cause);
		}

		protected virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
		{
			Debug.Log("OnFailedToConnectToPhoton " + cause);
			onConnectionError(cause);
		}
		
		protected virtual void OnReceivedRoomListUpdate()
		{
			Debug.Log("OnReceivedRoomListUpdate");
			onRoomsListUpdated();
		}
		
		protected virtual void OnJoinedRoom()
		{
			Debug.Log("OnJoinedRoom");
			onRoomJoin();
		}
		
		protected virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
		{
			Debug.Log("OnPhotonPlayerConnected " + newPlayer.ID);
			onPlayerConnected(newPlayer);
		}
		
		protected virtual void OnPhotonPlayerDisconnected(PhotonPlayer disconnectedPlayer)
		{
			Debug.Log("OnPhotonPlayerDisconnected " + disconnectedPlayer.ID);
			onPlayerDisconnected(disconnectedPlayer);
		}
		
		protected virtual void OnPhotonRandomJoinFailed()
		{
			Debug.Log("OnPhotonRandomJoinFailed");
			// A failed random join is reported through the same onRoomJoinFail event as a failed
			// join by name.
			onRoomJoinFail();
		}
		
		protected virtual void OnConnectedToMaster()
		{
			// This callback, like the max-CCU and authentication-failure ones below, is only
			// logged and raises no event.
			Debug.Log("OnConnectedToMaster");
		}
		
		protected virtual void OnPhotonMaxCccuReached()
		{
			Debug.Log("OnPhotonMaxCccuReached");
		}
		
		protected virtual void OnPhotonCustomRoomPropertiesChanged()
		{
			Debug.Log("OnPhotonCustomRoomPropertiesChanged ");
			onRoomPropertiesChanged();
		}
		
		protected virtual void OnPhotonPlayerPropertiesChanged(PhotonPlayer player)
		{
			Debug.Log("OnPhotonPlayerPropertiesChanged");
			onPlayerPropertiesChanged(player);
		}
		
		protected virtual void OnUpdatedFriendList()
		{
			Debug.Log("OnUpdatedFriendList");
			onUpdatedFriendList();
		}
		
		protected virtual void OnCustomAuthenticationFailed(string debugMessage) 
		{
			Debug.Log("OnCustomAuthenticationFailed " + debugMessage);
		}
	}
}
