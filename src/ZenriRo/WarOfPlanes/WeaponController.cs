/*
 * Holds one ProjectileWeapon per WeaponSlot on a plane and keeps their firing in step across
 * clients through a PhotonView. A local call acts on the weapon and, on the owning client, sends
 * the same action as an RPC to the others. The RPC handlers find the weapon by index and replay
 * the action without sending it again. The owner player's team picks the hit masks, and a seed set
 * in Start aligns the spread angles.
 */
using UnityEngine;
using System;

namespace ZenriRo.WarOfPlanes {
	public class WeaponController : MonoBehaviour, IWeaponController {	
		
		public WarPlane parentPlane {get;set;}
		public bool isMaster { 
			get { 
				// Without a PhotonView, the controller counts as owner and resolves everything
				// locally.
				if(_photonView == null) return true;
				return _photonView.isMine;			 
			} 
		}
		
		private IPlayer _ownerPlayer;
		
		public IPlayer ownerPlayer {
			get { return _ownerPlayer; }
			// Setting the owner recomputes every weapon's mask. Index 0 hits all four layers,
			// while a team name that casts to 1 or 2 selects Default plus the other team's layer;
			// for example, 1 gives Default|Team2. A null owner or team falls back to index 0.
			set {
				_ownerPlayer = value;
				InitHitLayers();
				_weaponsHitMask = _hitLayers[0];
				if(_ownerPlayer != null && _ownerPlayer.team != null) {
					_weaponsHitMask = _hitLayers[(int)_ownerPlayer.team.teamName];
				}
				InitWeaponArray();
				foreach(IWeapon weapon in _weapons) {
					if(weapon == null) continue;
					weapon.ownerPlayer = _ownerPlayer;
					//always hit by bombs to damage own base
					weapon.hitMask = weapon.weaponClass != WeaponClass.Bomb ? _weaponsHitMask : _hitLayers[0];
				}
			}
		}
		
		private PhotonView _photonView = null;		
		private Transform _transform;
		private ProjectileWeapon[] _weapons;
		
		/// <summary>
		/// Static, and filled once on first use for all controllers.
		/// </summary>
		private static int[] _hitLayers = null;
		
		private int _weaponsHitMask;
		
		private int _randomSeed;
		
		private static void InitHitLayers() {
			if(_hitLayers != null) return;
			_hitLayers = new int[] {
				(1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("TeamNone")) | (1 << LayerMask.NameToLayer("Team2")) | (1 << LayerMask.NameToLayer("Team1")),
				(1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Team2")),			
				(1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Team1"))						
			};
		}
		
		
	#region Uinty methods
		void Awake() {
			_transform = transform;
			_photonView = GetComponent<PhotonView>();
		}
		
		void Start () {
			// Uses the frame count as the seed. SendRPC only sends from the owner, so other
			// clients take the owner's value solely through SetRandomSeedRPC.
			_randomSeed = Time.frameCount;	
			SetRandomSeedRPC(_randomSeed);		
			SendRPC("SetRandomSeedRPC", _randomSeed);
		}

		void Update() {
			
		}
	#endregion
	
	#region Public interface
		void InitWeaponArray () {
			// Sized to the number of WeaponSlot values, so a slot cast to int is its index.
			// Created only once.
			if(_weapons == null) _weapons = new ProjectileWeapon[Enum.GetValues(typeof(WeaponSlot)).Length];
		}
		
		private Transform GetSlotTransform(WeaponSlot slot) {
			Transform parent = null;
			switch(slot) {
			case WeaponSlot.Gun: parent = TransformUtils.FindTransform(_transform, "Guns"); break;
			case WeaponSlot.Bomb: parent = TransformUtils.FindTransform(_transform, "BombDropper"); break;
			}
			return parent;
		}
		
		/// <summary>
		/// Any weapon already in the slot is destroyed first, so a null config empties the slot and
		/// returns false. Slots other than Gun and Bomb have no mount point and also return false.
		/// </summary>
		public bool SetWeapon(WeaponSlot slot, ProjectileWeaponCfg weaponCfg) {
			InitWeaponArray();
			if(_weapons[(int)slot] != null) {
				// Destroy takes effect at frame end, but clearing the entry stops lookups from
				// finding the weapon at once.
				Destroy(_weapons[(int)slot]);
				_weapons[(int)slot] = null;
			}		
			
			if(weaponCfg == null) return false;
			
			Transform parent = GetSlotTransform(slot);
			if(parent == null) { return false; }
			ProjectileWeapon weapon = parent.gameObject.AddComponent<ProjectileWeapon>();
			// The slot number becomes the weapon index that RPCs carry.
			weapon.Setup(this, (int)slot, weaponCfg);
			weapon.ownerPlayer = ownerPlayer;
			// Applies the stored seed. Once an owner has set a nonzero mask, the line below gives
			// bombs the all-layers mask and other weapons the team mask.
			weapon.SetRandomSeed(_randomSeed);
			//by default every weapon cant hit nothing, until an owner gives the team mask
			weapon.hitMask = _weaponsHitMask == 0 || weapon.weaponClass != WeaponClass.Bomb ? _weaponsHitMask : _hitLayers[0];
			
			// These events become RPCs only when this client is the owner.
			weapon.projectileDropped += OnProjectileDropped;
			weapon.projectileRemoved += OnProjectileRemoved;
			weapon.projectileExploded += OnProjectileExploded;
			
			_weapons[(int)slot] = weapon;
			
			return true;
		}	
		
		public IProjectileWeapon GetWeaponInSlot(WeaponSlot slot) {
			// Null before the first SetWeapon, because _weapons is still null then.
			if(_weapons == null) return null;
			return _weapons[(int)slot];
		}
		
		public bool HasWeaponInSlot(WeaponSlot slot) {
			if(_weapons != null && _weapons[(int)slot] != null) { return true; };
			return false;
		}
		
		private ProjectileWeapon GetWeapon(int idx) {
			if(_weapons == null) return null;
			// Matches by weapon index, which equals the slot number, and skips empty slots.
			foreach(ProjectileWeapon weapon in _weapons) {
				if(weapon != null && weapon.index == idx) return weapon;
			}
			return null;
		}
		
		public void StartFire(WeaponSlot slot) {
			// A disabled controller ignores fire starts. StopFire has no such check.
			if(!enabled) return;
			if(HasWeaponInSlot(slot)) {
				ProjectileWeapon weapon = _weapons[(int)slot];
				weapon.StartFire();				
				SendRPC("StartFireRPC", weapon.index);
			}
		}
		
		public void StopFire(WeaponSlot slot) {
			if(HasWeaponInSlot(slot)) {
				ProjectileWeapon weapon = _weapons[(int)slot];
				weapon.StopFire();
				SendRPC("StopFireRPC", weapon.index);
			}
		}
	#endregion
	
	#region Network events
		private void OnProjectileDropped(IProjectileWeapon weapon, int projId, Vector3 projPos, Vector3 projDir) {
			SendRPC("ProjectileDropRPC", weapon.index, projId, projPos, projDir);
		}
		
		
		private void OnProjectileRemoved(IProjectileWeapon weapon, int projId) {
			SendRPC("ProjectileRemoveRPC", weapon.index, projId);
		}	
		
		
		private void OnProjectileExploded(IProjectileWeapon weapon, int projId, Vector3 projPos) {
			SendRPC("ProjectileExplodeRPC", weapon.index, projId, projPos);
		}	
		
		
		
		private void SendRPC(string rpcName, params System.Object[] rpcParams) {
			if(_photonView != null && isMaster) {
				// Receivers don't resend, since the RPC handlers call the weapon directly.
				_photonView.RPC(rpcName, PhotonTargets.Others, rpcParams);		
			}
		}
	#endregion
	
	#region RPC
		[RPC]
		private void StartFireRPC(int idx) {
			ProjectileWeapon weapon = GetWeapon(idx);
			if(weapon != null) weapon.StartFire();
		}
		
		[RPC]
		private void StopFireRPC(int idx) {
			ProjectileWeapon weapon = GetWeapon(idx);
			if(weapon != null) weapon.StopFire();
		}
		
		[RPC]
		private void SetRandomSeedRPC(int seed) {
			_randomSeed = seed;	
			// A seed that arrives before any weapon exists is stored, and SetWeapon applies it to
			// weapons added later.
			if(_weapons == null) return;
			for(int i=0;i<_weapons.Length;++i) {
				if(_weapons[i] != null) _weapons[i].SetRandomSeed(seed);
			}
		}
		
		/// <summary>
		/// Unknown weapon indices are ignored, as in the other handlers.
		/// </summary>
		[RPC]
		private void ProjectileDropRPC(int weaponIdx, int projectileId, Vector3 pos, Vector3 dir) {
			ProjectileWeapon weapon = GetWeapon(weaponIdx);
			if(weapon != null) weapon.AddProjectile(projectileId, pos, dir);
		}	

		[RPC]
		private void ProjectileExplodeRPC(int weaponIdx, int projectileId, Vector3 pos) {
			ProjectileWeapon weapon = GetWeapon(weaponIdx);
			if(weapon != null) weapon.ExplodeProjectile(projectileId, pos);
		}		
			
		[RPC]
		private void ProjectileRemoveRPC(int weaponIdx, int projectileId) {
			ProjectileWeapon weapon = GetWeapon(weaponIdx);
			if(weapon != null) weapon.RemoveProjectile(projectileId);
		}		
	#endregion
		
	}
	
}
