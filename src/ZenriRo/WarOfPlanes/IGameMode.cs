/*
 * Contract for a networked match whose progress is a GameModeState, raising events for connection,
 * matchmaking, player registration and removal, plane spawns and destructions, remaining time and
 * game over, and keeping players keyed by int id. Start receives GameModeStartParameters; Stop
 * receives a callback that is given a GameModeEndInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public enum GameModeState {
		Created,
		Matchmaking,
		Loading,
		Gameplay,
		GameOver,
		Finished
	}

	public interface IGameMode {
		event Action connectedToNetEvent;
		event Action connectToNetFailedEvent;
		event Action matchmakingStartedEvent;
		event Action matchmakingFailedEvent;

		event Action<IPlayer> playerRegisteredEvent;
		event Action<IPlayer> playerRemovedEvent;
		event Action<IPlayer> userPlayerRegisteredEvent;
		event Action<IPlayer> onPlayersPlaneSpawned;
		event Action<IPlayer> onUserPlayersPlaneSpawned;
		event Action<IPlayer, IPlayer> onPlayerPlaneDestroyed;
		event Action<IPlayer, IPlayer> onUserPlayerPlaneDestroyed;

		event Action<float> onGameRestTimeChanged;
		event Action<IGameMode> onGameOver;

		string name { get; }

		bool isMaster { get; }
		float gameRestTime { get; }
		GameResult gameResults { get; }
		string sceneName { get; }
		GameModeState state { get; }

		int playersCount { get; }
		IEnumerable<IPlayer> players { get; }
		IPlayer userPlayer { get; }

		/// <summary>
		/// The ints from AllocatePlayerId, or passed to UsePlayerId, are the same ids that
		/// GetPlayer, RemovePlayer and ReleasePlayerId take; UsePlayerId returns a bool rather than
		/// an id.
		/// </summary>
		int AllocatePlayerId();
		bool UsePlayerId(int id);
		void ReleasePlayerId(int id);
		IPlayer GetPlayer(int id);
		IPlayer RegisterNewPlayer(NewPlayerInfo playerInfo);
		void RemovePlayer(int id);

		void Start(GameModeStartParameters startParams);
		void Stop(Action<GameModeEndInfo> onGameStopped);
	}
}
