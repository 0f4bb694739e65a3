/*
 * Tracks health for a damageable object, scaling incoming damage by a per-weapon-class multiplier.
 * It shows hit, damaged and destroyed effects and announces damage, healing and destruction
 * through events. Hit applies damage locally. When health reaches zero, only the client owning the
 * PhotonView, or any client if there is none, destroys the object by sending DestroyedRPC to every
 * client. DestroyedRPC sets isDestructed, swaps the effects and fires destroyedEvent, which
 * BotController uses to retarget.
 */
using UnityEngine;
using ZenriRo.WarOfPlanes;

namespace ZenriRo.WarOfPlanes
{
	public class DamageInfo
	{
		public enum HitType
		{
			Ordinary,
			Critical
		}

		public IWeapon weapon;
		public float damage;
	}
}

namespace ZenriRo.WarOfPlanes
{
	public class Destructible : MonoBehaviour, IDestructible
	{
		public float healthValue;
		public float gunDamageMult = 1f;
		public float bombDamageMult = 1f;
		public float rocketDamageMult = 1f;

		public GameObject hitFX;
		public GameObject criticalHitFX;
		public GameObject damagedFX;
		public GameObject heavyDamagedFX;
		public GameObject destroyFX;

		public GameObject destructionVisualisation;

		public Transform fxPoint;

		private float _healthMult = 1f;

		private float[] _damageClassMultiplier;
		private LocalGOCache.CacheEntry _hitFXCache;
		private LocalGOCache.CacheEntry _criticalHitFXCache;
		private LocalGOCache.CacheEntry _destroyFXCache;
		private Transform _damagedFxTransform;
		private Transform _heavyDamagedFXTransform;

		private PhotonView _photonView;

		public event System.Action<IDestructible, DamageInfo> preDamageEvent;
		public event System.Action<IDestructible, DamageInfo> damageEvent;
		public event System.Action<IDestructible, float> healEvent;
		public event System.Action<IDestructible, int> destroyedEvent;

		public float healthMultiplier
		{
			get
			{
				return _healthMult;
			}
			set
			{
				// Keeps the health fraction when rescaling: at multiplier 1 with 50 of 100 health,
				// setting 2 gives 100 of 200. Values at or below 0.01 become 0.01.
				float oldMaxHealth = maxHealth / _healthMult;
				float healthProc = health / maxHealth;
				_healthMult = value;
				if (_healthMult <= 0.01f)
				{
					_healthMult = 0.01f;
				}
				maxHealth = oldMaxHealth * _healthMult;
				health = maxHealth * healthProc;
			}
		}

		public float health { get; private set; }
		public float maxHealth { get; private set; }
		public bool isDestructed { get; private set; }

		private void Awake()
		{
			_photonView = GetComponent<PhotonView>();
			health = healthValue;
			maxHealth = healthValue;
			// Init replaces this array, so an array passed there must follow the same class index
			// order.
			_damageClassMultiplier = new float[] { gunDamageMult, bombDamageMult, rocketDamageMult };
		}

		private void Start()
		{
			// Effect caches are looked up here, and every use below checks its cache for null
			// first.
			_hitFXCache = LocalGOCache.Get(hitFX, 3);
			_criticalHitFXCache = LocalGOCache.Get(criticalHitFX);
			_destroyFXCache = LocalGOCache.Get(destroyFX);
		}

		/// <summary>
		/// Drops every subscriber of all four events.
		/// </summary>
		public void ClearEvents()
		{
			preDamageEvent = null;
			damageEvent = null;
			healEvent = null;
			destroyedEvent = null;
		}

		public void Init(float maxHealth, float[] damageMults)
		{
			this.maxHealth = maxHealth;
			health = maxHealth;
			_damageClassMultiplier = damageMults;
		}

		/// <summary>
		/// Returns true if the object is already destroyed or becomes destroyed now. preDamageEvent
		/// gets the DamageInfo object before scaling, so a handler can change its damage.
		/// </summary>
		public bool Hit(DamageInfo damageInfo, Vector3 pos, Vector3 normal)
		{
			if (isDestructed)
			{
				return true;
			}

			if (preDamageEvent != null)
			{
				preDamageEvent(this, damageInfo);
			}

			// The weapon class is the index into the multipliers: gun, bomb, rocket. Damage with
			// no weapon is not scaled.
			var hp = damageInfo.damage * (damageInfo.weapon != null ? _damageClassMultiplier[(int)damageInfo.weapon.weaponClass] : 1f);

			health -= hp;

			if (damageEvent != null)
			{
				damageEvent(this, damageInfo);
			}
			
			// A zero normal skips placing the hit effect.
			if (_hitFXCache != null && normal.sqrMagnitude > 0)
			{
				var fxT = _hitFXCache.nextInstance.transform;
				fxT.position = pos;
				fxT.forward = normal;
			}

			// With maxHealth 100, health below 60 adds the damaged effect once, and below 30 swaps
			// it for the heavy effect; both are parented to fxPoint or the root.
			if (health < 0.3f * maxHealth && heavyDamagedFX != null)
			{
				if (_damagedFxTransform)
				{
					Destroy(_damagedFxTransform.gameObject);
				}
				if (_heavyDamagedFXTransform == null)
				{
					_heavyDamagedFXTransform = (Instantiate(heavyDamagedFX) as GameObject).transform;
					_heavyDamagedFXTransform.parent = (fxPoint == null ? transform.root : fxPoint);
					_heavyDamagedFXTransform.localPosition = Vector3.zero;
					_heavyDamagedFXTransform.localRotation = Quaternion.identity;
				}
			}
			else if (health < 0.6f * maxHealth && damagedFX != null && _damagedFxTransform == null)
			{
				_damagedFxTransform = (Instantiate(damagedFX) as GameObject).transform;
				_damagedFxTransform.parent = (fxPoint == null ? transform.root : fxPoint);
				_damagedFxTransform.localPosition = Vector3.zero;
				_damagedFxTransform.localRotation = Quaternion.identity;
			}

			if (health <= 0)
			{
				// Clients that do not own the object hold it at 1 health and leave destruction to
				// the owner's RPC.
				if(_photonView != null && !_photonView.isMine)
				{
					health = 1;
					return false;
				}
				Destruct(damageInfo.weapon != null ? damageInfo.weapon.ownerPlayerId : -1);
				return true;
			}

			return false;
		}


		public void Destruct(int destroyerId)
		{
			health = 0;
			// Destruction runs on every client, including this one, through the RPC; an object
			// with no PhotonView is only here.
			if (_photonView != null)
				_photonView.RPC("DestroyedRPC", PhotonTargets.All, destroyerId);
			else
				DestroyedRPC(destroyerId);
		}

		[RPC]
		private void DestroyedRPC(int destroyerActorId)
		{
			Debug.Log("DestroyedRPC");
			health = 0;
			isDestructed = true;

			if (_damagedFxTransform)
			{
				Destroy(_damagedFxTransform.gameObject);
			}
			if (_heavyDamagedFXTransform)
			{
				Destroy(_heavyDamagedFXTransform.gameObject);
			}
			if(destructionVisualisation != null)
			{
				destructionVisualisation.SetActive(false);
			}
			if (_destroyFXCache != null)
			{
				var fxT = _destroyFXCache.nextInstance.transform;
				fxT.position = destructionVisualisation != null ? destructionVisualisation.transform.position : transform.root.position;
			}

			if (destroyedEvent != null)
			{
				destroyedEvent(this, destroyerActorId);
			}
		}

		public void Heal(float healthAmount)
		{
			if (isDestructed)
			{
				return;
			}

			// Health is capped at maxHealth, but healEvent reports the requested amount: 95 of 100
			// healed by 10 ends at 100 and reports 10.
			health += healthAmount;
			if(health > maxHealth)
			{
				health = maxHealth;
			}

			if(healEvent != null)
			{
				healEvent(this, healthAmount);
			}
		}
	}
}
