/*
 * Contract for one match participant: own and owner ids, bot, virtual and local flags, a team, a
 * settable plane config beside a read-only final one, and a current WarPlane with change and
 * destruction events.
 */
using System;

namespace ZenriRo.WarOfPlanes {
	public interface IPlayer {
		event Action<IPlayer, WarPlane> warPlaneChangedEvent;
		event Action<IPlayer, int> warPlaneDestroyedEvent;

		int id { get; }
		int ownerId { get; set; }
		bool isBot { get; }

		int spawnPointIdx { get; set; }
		string name { get; set; }
		PlaneCfg planeCfg { get; set; }
		PlaneCfg finalPlaneCfg { get; }
		string planeUpgradesString { get; set; }
		string botCfgId { get; set; }

		bool isVirtual { get; }
		bool isLocal { get; }

		ITeam team { get; }
		WarPlane warPlane { get; set; }

		void Spawn(PlayerSpawnParameters spawnParams);
		void Destroy();
	}
}
