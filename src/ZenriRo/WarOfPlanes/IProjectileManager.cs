/*
 * Declares the projectile manager contract and the two small types its events carry: hit details,
 * and a mutable flag with which handlers decide whether the projectile is removed.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public class ProjectileHitInfo {
		public Collider collider;
		public Vector3 pos = Vector3.zero, normal = Vector3.zero;
	}

	public class ProjectileActions {
		/// <summary>
		/// Defaults to removal; a handler sets it to false to keep the projectile.
		/// </summary>
		public bool removeProjectile = true;
	}

	public interface IProjectileManager {
		int hitLayerMask { get; set; }

		void Setup( float speed, float gravity, float range, float traceDist, ProjectileTraceType traceType, int hitLayersMask );
		int DropProjectile( Vector3 pos, Vector3 dir, Vector3 srcVelosity );
		int DropProjectile( int projId, Vector3 pos, Vector3 dir, Vector3 srcVelosity );
		void RemoveProjectile( int id );

		event Action<int,Vector3,ProjectileActions> onProjectileRangeReachedEvent;
		event Action<int,Vector3,ProjectileHitInfo[],ProjectileActions> onProjectileHitEvent;
	}
}
