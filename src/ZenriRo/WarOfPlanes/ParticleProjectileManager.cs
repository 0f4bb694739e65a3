/*
 * Draws the inherited projectile list as the particles of one particle system. Each frame it first
 * moves the projectiles and resolves hits, then copies the newest ones into particle slots and
 * hands that many particles back to the system. Awake sizes the particle buffer from
 * maxBulletsCount.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes {
    public class ParticleProjectileManager : BaseProjectileManager {	
    	private ParticleSystem _particleSystem;
    	private ParticleSystem.Particle[] _particles;
    	public int maxBulletsCount = 20;
    	public float particleSize = 1;
    	public Color particleColor = Color.white;

    	
    	private void Awake() {
    		_particleSystem = GetComponent<ParticleSystem>();
    		_particles = new ParticleSystem.Particle[maxBulletsCount];
    	}
    	
    	private void Start () {
    		// The emitter follows the main camera, one unit in front of it.
    		transform.parent = Camera.main.transform;
    		transform.localPosition = new Vector3(0, 0, 1);
    	}
    	
    	private void Update() {
    		UpdateMovementAndHits(Time.deltaTime);		
    		int particlesCount = _particleSystem.GetParticles(_particles);
    		int projectilesCount = _projectiles.Count;
    		int count = Mathf.Min(maxBulletsCount, projectilesCount);
    		// Walks the list from its end. With 25 projectiles and a limit of 20, particles 0..19
    		// show projectiles 24 down to 5, and the five oldest are not drawn.
    		for (int i = 0; i < count; i++) {
    			_particles[i] = SetProjectileToParticle(_particles[i], _projectiles[projectilesCount - i - 1]);
    		}
    
    		_particleSystem.SetParticles(_particles, count);
    	}
    	
    	private ParticleSystem.Particle SetProjectileToParticle(ParticleSystem.Particle p, ProjectileData proj) {
    		p.position = proj.position;
    		p.size = particleSize;
    		p.color = particleColor;
    		// A long lifetime keeps the system from expiring particles that are rewritten every
    		// frame anyway.
    		p.lifetime = 999;
    		p.startLifetime = 999;		
    		Debug.DrawLine(proj.position, proj.position + proj.velosity.normalized*_traceDist);		
    		return p;
    	}
    }
}
