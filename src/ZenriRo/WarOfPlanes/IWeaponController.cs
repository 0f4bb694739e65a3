/*
 * Contract for a plane's weapon holder, giving the projectile weapon in a slot.
 */
namespace ZenriRo.WarOfPlanes {
	public interface IWeaponController {
		bool isMaster { get; }
		WarPlane parentPlane { get; }

		IProjectileWeapon GetWeaponInSlot(WeaponSlot slot);
	}
}
