/*
 * Fires, reloads and deals damage for one weapon mounted on a plane. It spawns projectiles through
 * a projectile manager prefab that Setup loads, and it listens to that manager's hit event. Setup
 * has to run first, because Update returns while no manager exists. Each frame Update either waits
 * out a reload or, while firing, drops one projectile per fire-rate interval and spends clip ammo;
 * the clip setter starts a reload at zero. Drops and explosions are raised as events so
 * WeaponController can replay them on other clients, where AddProjectile, RemoveProjectile and
 * ExplodeProjectile apply them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ZenriRo.WarOfPlanes {
	public class ProjectileWeapon : MonoBehaviour, IProjectileWeapon {
		public event Action<IProjectileWeapon> clipAmountChangedEvent;
		public event Action<IProjectileWeapon, float> reloadingStartedEvent;
		public event Action<IProjectileWeapon> reloadingEndEvent;

		public IWeaponController parentController { get; private set; }	
		public IPlayer ownerPlayer { get; set; }
		public int ownerPlayerId { get { return ownerPlayer == null ? -1 : ownerPlayer.id; } }
		
		public int index { get; private set; }

		private int _hitMask;
		public int hitMask { 
			get { return _hitMask; }
			// Also pushes the mask into an existing projectile manager. A mask set before Setup
			// reaches the manager through Setup instead.
			set { 
				_hitMask = value;
				if(_projectilesManager != null) _projectilesManager.hitLayerMask = _hitMask;
			} 
		}

		public WeaponClass weaponClass { get; private set; }
		public float damage { get; private set; }	
		public float range { get; private set; }
		public Transform jointTransform { get; private set; }	
		public int clipSize { get; private set; }

		private int _clipAmount = 0;
		public int clipAmount { 
			get { return _clipAmount; } 
			set { 
				// Clamps to clipSize, so with clipSize 30, setting 45 stores 30. Any value at or
				// below zero stores 0 and starts a reload. An unchanged value returns without
				// raising clipAmountChangedEvent.
				int val = Mathf.Min(value, clipSize);
				if(_clipAmount == val) return;
				if(val <= 0) {
					_clipAmount = 0;
					StartReload();
				} else {
					_clipAmount = val;
				}	
				
				if(clipAmountChangedEvent != null) clipAmountChangedEvent(this);		
			}
		}
		
		public float fireRate { get; private set; }	
		private float _nextProjectileTime = 0;
		public float reloadTime { get; private set; }
		private float _reloadEndTime = 0;		
		public float coneAngle { get; private set; }	
		public float gravity { get; private set; }
		
		private GameObject _muzzleFlashGO;
		private GameObject _projectileManagerGO;
		private LocalGOCache.CacheEntry _explodesCache;
		private System.Random _random = new System.Random();
		
		private IProjectileManager _projectilesManager;
		private bool _isMaster { get { return parentController.isMaster; } }
		
		private bool _fireStarted = false;
		private bool _reloading = false;		
		
		public event Action<IProjectileWeapon, int, Vector3, Vector3> projectileDropped;
		public event Action<IProjectileWeapon, int> projectileRemoved;
		public event Action<IProjectileWeapon, int, Vector3> projectileExploded;	
		private float _projectileExplosionRadius = 0;
		/// <summary>
		/// A positive explosion radius marks projectiles whose drop and explosion are decided by
		/// the owning client and replayed on the others.
		/// </summary>
		private bool _isProjectilesNetSynced { get { return _projectileExplosionRadius > 0; } }
		
		private Vector3 _parentVelosity {
			get {
				// The plane's flight motion, passed as the parent velocity to every DropProjectile
				// call.
				return parentController.parentPlane.flightController.velosity*parentController.parentPlane.flightController.direction;
			}
		}

		public string sfxName = string.Empty;
		public float sfxPitch = 1.0f;
		private bool _isSFXPlaying = false;
		/// <summary>
		/// Maps colliders to their Destructible, storing null for colliders without one, so the
		/// parent walk runs once per collider.
		/// </summary>
		private Dictionary<Collider, Destructible> _cachedDestructibles = new Dictionary<Collider, Destructible>();
		
		void Awake() {
			jointTransform = transform;
		}

		void Start () {
			
		}
		
		void Update() {
			if(_projectilesManager == null) return;
			
			
			if(_reloading) {
				// While reloading, nothing fires until the reload time has passed.
				if(Time.time >= _reloadEndTime) EndReload();
				return;
			}
			
			if(_fireStarted) {
				if(_nextProjectileTime <= Time.time) {
					// Half the cone angle bounds the random spread on either side of forward.
					float angle = coneAngle/2f;
					// Non-owning clients don't spawn synced projectiles here; those arrive through
					// AddProjectile instead. _nextProjectileTime only advances after an actual
					// drop.
					if(_isMaster || !_isProjectilesNetSynced) {
						// Bombs are held back while the plane is rotating.
						if(weaponClass != WeaponClass.Bomb || !parentController.parentPlane.flightController.isPlaneRotating) {
							Vector3 pos = jointTransform.position;
							// Rotates forward around the world Z axis by a random angle in
							// [-angle, angle).
							Vector3 dir = (Quaternion.Euler(0, 0, GetRandom(-angle, angle))*jointTransform.forward);
							int projId = _projectilesManager.DropProjectile(pos, dir, _parentVelosity);
							if(projectileDropped != null) projectileDropped(this, projId, pos, dir);
							// fireRate is shots per second, so 10 gives a 0.1 s gap.
							_nextProjectileTime = Time.time + 1.0f/fireRate;
							// Goes through the setter, so the last round in the clip triggers
							// StartReload.
							clipAmount--;
						}
					}
				}			

				// Runs every frame while firing, but PlayFireSFX starts the looped sound only
				// once.
				PlayFireSFX();
			}
		}
		
		private void StartReload() {
			// Re-entry is ignored, so a running reload keeps its end time.
			if(_reloading) return;
			_reloading = true;
			_reloadEndTime = Time.time + reloadTime;
			if(reloadingStartedEvent != null) reloadingStartedEvent(this, reloadTime);
			UpdateMuzzleFlash();
			StopFireSFX();
		}
		
		private void EndReload() {
			// The flag is cleared first so UpdateMuzzleFlash below sees the weapon as ready. The
			// refill through clipAmount raises clipAmountChangedEvent.
			_reloading = false;
			if(reloadingEndEvent != null) reloadingEndEvent(this);
			clipAmount = clipSize;
			UpdateMuzzleFlash();
		}

		/// <summary>
		/// Copies the config, then loads optional prefabs from Resources. A missing prefab is
		/// logged and skipped, and without a manager Update stays idle.
		/// </summary>
		public void Setup(IWeaponController parentController, int index, ProjectileWeaponCfg cfg) {
			this.parentController = parentController;
			this.index = index;			
			weaponClass = cfg.weaponClass;
			fireRate = cfg.fireRate;
			clipSize = cfg.clipSize;
			// Assigned after clipSize so the setter clamps against the new size.
			clipAmount = clipSize;
			range = cfg.range;
			reloadTime = cfg.reloadTime;
			coneAngle = cfg.projectileCone;
			gravity = cfg.projectileGravity;
			damage = cfg.damage;
			_projectileExplosionRadius = cfg.projectileExplosionRadius;
			if(!string.IsNullOrEmpty(cfg.muzzleFlashPrefab)) {	
				string prefabPath = "Weapons/MuzzleFlashes/" + cfg.muzzleFlashPrefab;
				GameObject prefab = Resources.Load(prefabPath) as GameObject;
				if(prefab == null) {
					Debug.LogError("Weapon init: can't find muzzle flash ["+prefabPath+"]");
				} else {				
					_muzzleFlashGO = GameObject.Instantiate(prefab) as GameObject;
					_muzzleFlashGO.transform.parent = jointTransform;
					_muzzleFlashGO.transform.localPosition = Vector3.zero;
					_muzzleFlashGO.transform.localRotation = Quaternion.identity;
				}
				UpdateMuzzleFlash();
			}
			
			if(!string.IsNullOrEmpty(cfg.projectileMangerPrefab)) {				
				string prefabPath = "Weapons/ProjectileManagers/" + cfg.projectileMangerPrefab;
				GameObject prefab = Resources.Load(prefabPath) as GameObject;
				if(prefab == null) {
					Debug.LogError("Weapon init: can't find projectile manager ["+prefabPath+"]");
				} else {				
					_projectileManagerGO = GameObject.Instantiate(prefab) as GameObject;
					// The manager is parented under the root object, not the gun joint.
					_projectileManagerGO.transform.parent = transform.root;
					_projectileManagerGO.transform.localPosition = Vector3.zero;
					_projectileManagerGO.transform.localRotation = Quaternion.identity;
					// The manager's hits come back through OnProjectileHit.
					_projectilesManager = _projectileManagerGO.GetComponent<BaseProjectileManager>();
					_projectilesManager.Setup(cfg.projectileSpeed, cfg.projectileGravity, cfg.range, cfg.projectileTraceDistance, cfg.projectileTraceType, _hitMask);
					_projectilesManager.onProjectileHitEvent += OnProjectileHit;
				}		
			}
			
			SetupExplode(cfg.explodePrefab);
			
			// Zero times let the first shot fire at once.
			_nextProjectileTime = 0;
			_reloadEndTime = 0;	

			sfxName = cfg.sfxName;
			sfxPitch = cfg.sfxPitch;
		}
		
		private void SetupExplode(string explodePrefabName) {
			if(string.IsNullOrEmpty(explodePrefabName)) return;
			string prefabPath = "Weapons/FX/";
			GameObject explodePrefab = Resources.Load(prefabPath + explodePrefabName) as GameObject;
			_explodesCache = LocalGOCache.Get(explodePrefab);
		}
		
		public void SetRandomSeed(int seed) {
			// Reseeding makes the spread angles a repeatable sequence, so weapons given the same
			// seed draw the same angles in the same order.
			_random = new System.Random(seed);
		}
		
		private float GetRandom(float min, float max) {
			// Maps NextDouble's [0,1) onto [min,max). For min -5 and max 5, a draw of 0.25 gives
			// -2.5.
			return min + (max-min)*(float)_random.NextDouble();
		}		
		
		public void StartFire() {
			_fireStarted = true;
			UpdateMuzzleFlash();
			PlayFireSFX();
		}		
		
		public void StopFire() {
			_fireStarted = false;
			UpdateMuzzleFlash();
			StopFireSFX();
		}

		private void PlayFireSFX() {
			if (string.IsNullOrEmpty(sfxName))
			    return;
			if (_reloading)
			    return;
			if (!_isSFXPlaying)
			{
				SoundManager.PlaySFX(gameObject, SoundManager.Load(sfxName, null), true, 1f, sfxPitch);
				_isSFXPlaying = true;
			}
		}
		
		private void StopFireSFX() {
			if (_isSFXPlaying) {
				SoundManager.StopSFXObject(gameObject);
				_isSFXPlaying = false;
			}
		}
		
		private void UpdateMuzzleFlash() {
			// The flash shows only while firing and not reloading.
			if(_muzzleFlashGO) _muzzleFlashGO.SetActive(_fireStarted && !_reloading);
		}
		
	#region LOCAL Projectiles
		/// <summary>
		/// Replays a projectile dropped by another client, under the id it sent.
		/// </summary>
		public void AddProjectile(int projId, Vector3 pos, Vector3 dir) {
			_projectilesManager.DropProjectile(projId, pos, dir, _parentVelosity);
		}

		public void RemoveProjectile(int projId) {
			_projectilesManager.RemoveProjectile(projId);
		}
		
		/// <summary>
		/// Replays a remote explosion, so damage is applied locally around pos too.
		/// </summary>
		public void ExplodeProjectile(int projId, Vector3 pos) {
			Debug.Log("ExplodeProjectile "+projId);
			MakeDamageByExplosion(pos);				
			_projectilesManager.RemoveProjectile(projId);
			if(_explodesCache != null) {
				Transform trans = _explodesCache.nextInstance.transform;
				trans.position = pos;						
			}
		}

		private void OnProjectileHit(int id, Vector3 pos, ProjectileHitInfo[] hits, ProjectileActions actions) {		
			// Equivalent to !synced || owner. Unsynced projectiles are resolved by every client,
			// synced ones only by the owner. removeProjectile is false on non-owners, which leaves
			// their copies to the replayed remove or explode.
			bool master = _isProjectilesNetSynced && _isMaster || !_isProjectilesNetSynced;
			actions.removeProjectile = master;
			if(master) {	
				if(weaponClass == WeaponClass.Bomb) {
					MakeDamageByExplosion(pos);				
			
					if(_explodesCache != null) {
						Transform trans = _explodesCache.nextInstance.transform;
						trans.position = pos;
						
					}
					// Only the owner announces synced explosions. Unsynced ones are already
					// resolved on each client.
					if(_isProjectilesNetSynced && _isMaster) {
						if(projectileExploded != null) projectileExploded(this, id, pos);
					}
					
				} else {
					MakeDamageByProjectile(hits);
				}
			}
		}
		
		/// <summary>
		/// Applies the full damage once per hit entry, at the reported point and normal. Entries on
		/// colliders without a Destructible are skipped.
		/// </summary>
		private void MakeDamageByProjectile(ProjectileHitInfo[] hits) {
			foreach(var info in hits) {
				Destructible destructible = null;
				if(_cachedDestructibles.ContainsKey(info.collider)) {
					destructible = _cachedDestructibles[info.collider];
				}
				else {
					destructible = GetDestructible(info.collider);
					_cachedDestructibles[info.collider] = destructible;
				}
								
				if(destructible != null) {
	 				DamageInfo damageInfo = new DamageInfo();
	 				damageInfo.weapon = this;
	                damageInfo.damage = damage;	                                            
					
	                destructible.Hit(damageInfo, info.pos, info.normal);
				}			
			}
		}
		
		private void MakeDamageByExplosion(Vector3 pos) {
			// Uses the explosion radius and the current hit mask. Every Destructible inside takes
			// the same full damage, with no falloff by distance.
			Collider[] colliders = Physics.OverlapSphere(pos, _projectileExplosionRadius, _hitMask);
			// A Destructible with several colliders in the blast is hit once.
			HashSet<Destructible> damaged = new HashSet<Destructible>();
			foreach(Collider col in colliders) {
				Destructible destructible = null;
				if(_cachedDestructibles.ContainsKey(col)) {
					destructible = _cachedDestructibles[col];
				}
				else {
					destructible = GetDestructible(col);
					_cachedDestructibles[col] = destructible;
				}
				
				if(destructible != null && damaged.Add(destructible)) {
	 				DamageInfo damageInfo = new DamageInfo();
	 				damageInfo.weapon = this;
	                damageInfo.damage = damage;	

					// Explosion hits carry a zero point and normal.
					destructible.Hit(damageInfo, Vector3.zero, Vector3.zero);
				}
			}
		}		
		
		/// <summary>
		/// Walks from the collider up through its parents and returns the first Destructible found,
		/// or null after the root.
		/// </summary>
		private Destructible GetDestructible(Collider hitCollider) {
			Transform target = hitCollider.transform;
			for(;target != null;target = target.parent) {
                Destructible destructible = target.GetComponent<Destructible>();
                if(destructible) {
					return destructible;
                }
			}
			return null;
		}
		
	#endregion
		
	}
}
