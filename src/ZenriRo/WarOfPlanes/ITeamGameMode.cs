/*
 * Game mode with teams, looked up by TeamNames, each with a float power.
 */
using System;

namespace ZenriRo.WarOfPlanes {
	public interface ITeamGameMode : IGameMode {
		event Action<ITeam, float> onTeamPowerChanged;
		ITeam GetTeam(TeamNames teamName);

		ITeam GetEnemyTeam(TeamNames teamName);

		float GetTeamPower(TeamNames teamName);
	}
}
