/*
 * Configuration record for one projectile weapon: combat stats, projectile settings that match the
 * projectile manager's Setup parameters, and the names of prefabs and the sound to use.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public class ProjectileWeaponCfg {
		public string id;
		public WeaponClass weaponClass;
		public float damage;
		public float range;
		public int clipSize;
		public float fireRate;
		public float reloadTime;
		public float criticalHitChance;
		public float projectileCone;

		public float projectileSpeed;
		public float projectileGravity;
		public ProjectileTraceType projectileTraceType;
		public float projectileTraceDistance;
		public float projectileExplosionRadius;
		public string projectileMangerPrefab;

		public float uiParam;

		public string muzzleFlashPrefab;
		public string explodePrefab;
		public string sfxName;
		public float sfxPitch;

		public override string ToString(){
			return string.Format("[ProjectileWeaponCfg] id={0}",id);
		}

		/// <summary>
		/// Copies all twenty fields one by one, so a new field must be added here too, or clones
		/// will hold its default value.
		/// </summary>
		public ProjectileWeaponCfg Clone(){
			return new ProjectileWeaponCfg {
				id = this.id,
				weaponClass=this.weaponClass,
				damage = this.damage,
				range = this.range,
				clipSize=this.clipSize,
				fireRate = this.fireRate,
				reloadTime = this.reloadTime,
				criticalHitChance = this.criticalHitChance,
				projectileCone = this.projectileCone,
				
				projectileSpeed = this.projectileSpeed,
				projectileGravity = this.projectileGravity,
				projectileTraceType = this.projectileTraceType,
				projectileTraceDistance = this.projectileTraceDistance,
				projectileExplosionRadius = this.projectileExplosionRadius,
				projectileMangerPrefab = this.projectileMangerPrefab,
				
				uiParam = this.uiParam,
				
				muzzleFlashPrefab=this.muzzleFlashPrefab,
				explodePrefab = this.explodePrefab,
				sfxName = this.sfxName,
				sfxPitch = this.sfxPitch
			};
		}
	}
}
