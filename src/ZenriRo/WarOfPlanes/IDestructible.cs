/*
 * Contract for anything that can be damaged, healed and destroyed: Hit takes a DamageInfo with hit
 * position and normal and returns a bool, and events cover pre-damage, damage, healing and
 * destruction by a destroyer id.
 */
using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public interface IDestructible {
		event Action<IDestructible, DamageInfo> preDamageEvent;
		event Action<IDestructible, DamageInfo> damageEvent;
		event Action<IDestructible, float> healEvent;
		event Action<IDestructible, int> destroyedEvent;

		float health { get; }
		float maxHealth { get; }
		bool isDestructed { get; }

		bool Hit(DamageInfo damageInfo, Vector3 pos, Vector3 normal);
		void Heal(float healthAmount);
		void Destruct(int destroyerId);
	}
}
