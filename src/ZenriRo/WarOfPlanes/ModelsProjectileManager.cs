/*
 * Steps the base simulation each frame and shows one pooled model per live projectile. Models are
 * matched to projectiles by list index, not id, so they are reassigned when projectiles are
 * removed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes {
	public class ModelsProjectileManager : BaseProjectileManager{
		public GameObject projectileModelPrefab;

		//objects
		private LocalGOCache.CacheEntry _projectilesCache;
		private List<Transform> _spawnedProjectiles = new List<Transform>();

		/// <summary>
		/// Without a prefab no cache exists and no models are spawned.
		/// </summary>
		private void Start(){
			if(projectileModelPrefab!=null){
				_projectilesCache = LocalGOCache.Get(projectileModelPrefab);
			}
		}

		private void Update() {
			UpdateMovementAndHits(Time.deltaTime);
			SyncModelsCount();
			// Models are placed only when there are enough of them; after the sync there are too
			// few only when no cache exists.
			if( _spawnedProjectiles.Count >= _projectiles.Count ){
				for(int i=0,numProjectiles=_projectiles.Count;i<numProjectiles;++i){
					var proj = _projectiles[i];
					var projTr = _spawnedProjectiles[i];
					projTr.position = proj.position;
					projTr.forward = proj.velosity;
				}
			}
		}
		
		private void SyncModelsCount(){
			// Extra models are deactivated from the end of the list; missing ones are taken from
			// the cache.
			if( _spawnedProjectiles.Count > _projectiles.Count ){
				for(int i=0,numProjectiles=_spawnedProjectiles.Count - _projectiles.Count;i<numProjectiles;++i){
					_spawnedProjectiles[_spawnedProjectiles.Count-1].gameObject.SetActive(false);
					_spawnedProjectiles.RemoveAt(_spawnedProjectiles.Count-1);
				}
			}else if(_projectilesCache!=null){
				for(int i=0,numProjectiles=_projectiles.Count - _spawnedProjectiles.Count;i<numProjectiles;++i){
					_spawnedProjectiles.Add( _projectilesCache.nextInstance.transform );
				}
			}
		}
	}
}
