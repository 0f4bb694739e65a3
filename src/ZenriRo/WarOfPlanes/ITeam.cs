/*
 * Contract for a named team with a player cap, players added by id and reachable by index, a
 * settable enemy flag and a change event.
 */
using System;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes {
	public interface ITeam {
		event Action<ITeam> onTeamChanged;

		TeamNames teamName { get; }

		int playersCount { get; }
		int maxPlayers { get; }
		IEnumerable<IPlayer> players { get; }

		bool isEnemy { get; set; }

		IPlayer AddPlayer(int id);
		bool RemovePlayer(IPlayer player);
		IPlayer GetByIndex(int index);
		int GetPlayerIndex(IPlayer player);
	}
}
