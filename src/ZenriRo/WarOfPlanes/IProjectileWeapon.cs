/*
 * Contract for a clip-fed projectile weapon: Setup ties it to a controller, index and
 * ProjectileWeaponCfg, StartFire and StopFire bracket firing, the reload-start event carries a
 * float, and projectiles are tracked by int id through add, remove and explode calls, each of
 * which has a matching event.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public interface IProjectileWeapon : IWeapon {
		event Action<IProjectileWeapon> clipAmountChangedEvent;
		event Action<IProjectileWeapon, float> reloadingStartedEvent;
		event Action<IProjectileWeapon> reloadingEndEvent;
		event Action<IProjectileWeapon, int, Vector3, Vector3> projectileDropped;
		event Action<IProjectileWeapon, int> projectileRemoved;
		event Action<IProjectileWeapon, int, Vector3> projectileExploded;

		IWeaponController parentController { get; }
		int clipSize { get; }
		int clipAmount { get; set; }
		float fireRate { get; }
		float reloadTime { get; }

		void Setup(IWeaponController parentController, int index, ProjectileWeaponCfg cfg);
		void StartFire();
		void StopFire();
		void AddProjectile(int projId, Vector3 pos, Vector3 dir);
		void RemoveProjectile(int projId);
		void ExplodeProjectile(int projId, Vector3 pos);
	}
}
