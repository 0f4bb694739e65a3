/*
 * Simulates projectiles in code, without physics bodies: each is a ProjectileData record that is
 * moved by hand, pulled down by gravity, removed at a distance limit and tested for hits with a
 * ray or sphere query. Setup stores the shared config, DropProjectile adds records, and a subclass
 * calls UpdateMovementAndHits each frame. Range and hit results go out through events, and a
 * handler can keep the projectile alive through the ProjectileActions argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
	public class BaseProjectileManager: MonoBehaviour, IProjectileManager{
		protected class ProjectileData {
			public int id;
			public Vector3 position;
			public Vector3 velosity;
			public float passedDistance;
		}

		//config
		protected float _speed, _gravity; 
		protected float _range, _traceDist;
		protected ProjectileTraceType _traceType;
		protected int _prevId = 0;

		public event Action<int,Vector3,ProjectileActions> onProjectileRangeReachedEvent;
		public event Action<int,Vector3,ProjectileHitInfo[],ProjectileActions> onProjectileHitEvent;

		public int hitLayerMask { get; set; }
		public virtual void Setup( float speed, float gravity, float range, float traceDist, ProjectileTraceType traceType, int hitLayersMask ){
			_speed = speed;
			_gravity = gravity;
			_range = range;
			_traceDist = traceDist;
			_traceType = traceType;
			this.hitLayerMask = hitLayersMask;
		}
		
		/// <summary>
		/// Velocity is dir times the configured speed plus the shooter's velocity, and dir is not
		/// normalized here: dir (0,0,1), speed 100 and source (0,0,50) give (0,0,150). The id is
		/// not checked for duplicates.
		/// </summary>
		public virtual int DropProjectile( int projId, Vector3 pos, Vector3 dir, Vector3 srcVelosity ) {
			var data = new ProjectileData { 
				id = projId,
				position = pos,
				velosity = dir*_speed + srcVelosity
			};
			_projectiles.Add( data );
			return data.id;
		}
		public virtual int DropProjectile( Vector3 pos, Vector3 dir, Vector3 srcVelosity ){
			return DropProjectile(GetNextId(),pos,dir,srcVelosity);
		}
		public virtual void RemoveProjectile( int id ){
			_projectiles.RemoveAll(p=>p.id==id);
		}


		protected List<ProjectileData> _projectiles = new List<ProjectileData>();

		/// <summary>
		/// i advances only when the current projectile stays, because RemoveAt shifts the next one
		/// into slot i.
		/// </summary>
		protected virtual void UpdateMovementAndHits( float dt ){
			for(int i=0;i<_projectiles.Count;)
			{
				var proj = _projectiles[i];
				// Distance grows by the configured speed times dt, not by the actual velocity, so
				// gravity and the shooter's velocity do not change when the range is reached.
				var step = _speed * dt;

				//dis range
				proj.passedDistance += step;
				if(proj.passedDistance > _range){
					var projActions = new ProjectileActions{ removeProjectile = true};
					if(onProjectileRangeReachedEvent!=null)
						onProjectileRangeReachedEvent(proj.id, proj.position, projActions);

					if(projActions.removeProjectile){
						_projectiles.RemoveAt(i);
						continue;
					}
				}

				//gravity
				var g = new Vector3(0,-_gravity*dt,0);
				proj.velosity += g;

				//move
				proj.position += proj.velosity*dt;


				//collider cast
				var hits = CheckCollision(proj.position,proj.velosity.normalized);
				// Null (no ray hit, or an unknown trace type) and an empty sphere result both
				// count as no hit.
				if(hits != null && hits.Length>0){
					var projActions = new ProjectileActions{ removeProjectile = true};
					if(onProjectileHitEvent!=null)
						onProjectileHitEvent(proj.id, proj.position, hits, projActions);

					if(projActions.removeProjectile){
						_projectiles.RemoveAt(i);
						continue;
					}
				}
				++i;
			}
		}
		
		/// <summary>
		/// Ray mode returns at most one hit, with point and normal, found within traceDist along
		/// dir. Sphere mode returns every collider within traceDist of pos, with pos and normal
		/// left at zero. Any other trace type returns null.
		/// </summary>
		protected ProjectileHitInfo[] CheckCollision(Vector3 pos, Vector3 dir){
			if( _traceType == ProjectileTraceType.Ray ) {
				var hitInfo = new RaycastHit();
				if(Physics.Raycast(pos, dir, out hitInfo, _traceDist, this.hitLayerMask )){
					return new []{ new ProjectileHitInfo{
					   collider = hitInfo.collider,
					   pos = hitInfo.point,
					   normal = hitInfo.normal
				   }};
				}
				return null;
			}	
			if( _traceType == ProjectileTraceType.Sphere ){
				var colliders = Physics.OverlapSphere(pos, _traceDist, this.hitLayerMask );
				var res = new ProjectileHitInfo[colliders.Length];
				for(int i=0;i<res.Length;++i){
					res[i]=new ProjectileHitInfo{collider=colliders[i]};
				}
				
				if( res.Length > 0 )
					Debug.Log("!HIT!");
				return res;
			}
			return null;
		}

		protected virtual int GetNextId(){
			// Ids run 1, 2 and so on up to int.MaxValue-2, then wrap to 0.
			return _prevId = (_prevId+1)%(int.MaxValue-1);
		}
	}
}
