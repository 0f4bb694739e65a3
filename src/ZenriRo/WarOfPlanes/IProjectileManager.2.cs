using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public interface IProjectileManager {
		event Action<int, Vector3, ProjectileActions> onProjectileRangeReachedEvent;
		event Action<int, Vector3, ProjectileHitInfo[], ProjectileActions> onProjectileHitEvent;

		int hitLayerMask { get; set; }

		void Setup(float speed, float gravity, float range, float traceDist, ProjectileTraceType traceType, int hitLayersMask);
		int DropProjectile(Vector3 position, Vector3 dir, Vector3 srcVelosity);
		/// <summary>
		/// This overload takes the id from the caller; the other gets none and must produce its
		/// own.
		/// </summary>
		int DropProjectile(int id, Vector3 position, Vector3 dir, Vector3 srcVelosity);
		void RemoveProjectile(int id);
	}
}
