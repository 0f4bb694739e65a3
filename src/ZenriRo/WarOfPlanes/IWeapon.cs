/*
 * Properties shared by all weapons: owner, index, class, hit mask, damage, range, gravity and
 * joint transform.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public interface IWeapon {
		IPlayer ownerPlayer { get; set; }
		int ownerPlayerId { get; }
		int index { get; }
		WeaponClass weaponClass { get; }
		int hitMask { get; set; }
		float damage { get; }
		float range { get; }
		float gravity { get; }
		Transform jointTransform { get; }
	}
}
