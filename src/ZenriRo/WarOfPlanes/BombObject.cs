/*
 * Falling bomb: each frame gravity pulls its velocity down, it moves in world space, turns to face
 * its direction of travel, and is removed below a set height. A collision after the arming delay
 * has passed damages every OldDestructible within _damageRadius once, spawns one explosion effect
 * and destroys the bomb. BombDropper sets its velocity, damage info, radius and delay right after
 * spawning it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZenriRo.WarOfPlanes
{
    public class BombObject : MonoBehaviour
    {

        public GameObject _explosionPrefab;

        public float _damageToAffectedObject = 10.0f;
        public float _damageRadius = 2.0f;
        public float _safeTime = 2.0f;
        public float _lowerPossiblePosition = -10.0f;
        public float _compensatedGravity = 9.0f;

        public OldDamageInfo _damageInfo;

        /// <summary>
        /// A value set through SetSpeedVector before Start runs survives, because Start does not
        /// touch this field.
        /// </summary>
        private Vector3 _currentSpeedVector = new Vector3(0.0f, -1.0f, 0.0f);
        private Transform _thisGOTransform;
        private float _currentSafeCounter = 0.0f;
        private List<OldDestructible> _damagedDestructibles = new List<OldDestructible>();
        private bool _isExploded = false;


        /// <summary>
        /// Heading the rotation is measured from; it starts along +X and is advanced by the same
        /// angle as each rotation applied.
        /// </summary>
        private Vector3 _currentObjDirection;
        private Vector3 _newObjDirection;

        // Use this for initialization
        void Start()
        {
            _thisGOTransform = gameObject.transform;
            // Copied here rather than at declaration, so a _safeTime set by BombDropper right
            // after Instantiate takes effect.
            _currentSafeCounter = _safeTime;
        
            _currentObjDirection = new Vector3(1.0f, 0.0f, 0.0f);
        }

        // Update is called once per frame
        void Update()
        {
            UpdatePosition();
            UpdateSafeCounter();

            _newObjDirection = _currentSpeedVector;
            _newObjDirection.Normalize();

            UpdateGameObjRotation(_newObjDirection);
        }

        public void SetDamageInfo(OldDamageInfo damageInfo)
        {
            _damageInfo = damageInfo;
        }

        private void UpdateSafeCounter()
        {
            _currentSafeCounter -= Time.deltaTime;

            // Only the sign matters to OnCollisionEnter, so the counter is held at -1 once armed.
            if (_currentSafeCounter <= -1.0f)
            {   //freeze
                _currentSafeCounter = -1.0f;
            }
        }

        private void UpdatePosition()
        {
            // Example: with _compensatedGravity 9 and a 0.02 s frame the vertical speed drops by
            // 0.18 units per second each frame.
            _currentSpeedVector.y -= _compensatedGravity * Time.deltaTime;
            _thisGOTransform.Translate(_currentSpeedVector * Time.deltaTime, Space.World);

            if (_thisGOTransform.position.y < _lowerPossiblePosition)
            {   //delete object
                Destroy(gameObject);
            }

        }

        void OnCollisionEnter(Collision collision)
        {
             // Collisions during the arming delay are ignored and the bomb keeps falling.
             if (_currentSafeCounter <= 0.0f)
             {
                DealExplosionDamage(gameObject.transform.position, _damageRadius);
             }
        }

        private void DealExplosionDamage(Vector3 center, float radius)
        {
            // If the sphere returns no colliders, ExplodeTarget never runs, so nothing is
            // destroyed and the bomb keeps falling.
            Collider[] hitColliders = Physics.OverlapSphere(center, radius);

            for (int i = 0; i < hitColliders.Length; i++)
            {
                // The bomb is destroyed while handling the first collider, but the loop still
                // damages each destructible in range once, and only the first collider spawns the
                // explosion effect.
                ExplodeTarget(hitColliders[i].gameObject);
            }
        }

        private void ExplodeTarget(GameObject target)
        {
            // Several colliders on one plane resolve to the same root destructible, which one
            // bomb hits once.
            OldDestructible destractible = OldDestructible.GetDestructibleForObject(target);

            if (destractible != null && _damagedDestructibles.Contains(destractible) == false)
            {
                _damagedDestructibles.Add(destractible);
                destractible.GetHit(_damageInfo);
            }

            if (_explosionPrefab != null && _isExploded == false)
            {
                Instantiate(_explosionPrefab, gameObject.transform.position, transform.rotation);
            }

            _isExploded = true;

            Destroy(gameObject);
        }


        public void SetSpeedVector(Vector3 speedVector)
        {
            _currentSpeedVector = new Vector3(speedVector.x, speedVector.y, speedVector.z);
        }

        private void UpdateGameObjRotation(Vector3 setObjDirection)
        {
            float angle = 0.0f;
            Vector3 upVector = new Vector3(0, 0, 1);

            if (_thisGOTransform == null)
            {
                return;
            }

            // Vector3.Angle is unsigned, 0 to 180 degrees, so the turn direction comes from the
            // sign of the target's x.
            angle = Vector3.Angle(_currentObjDirection, setObjDirection);
            
            if (setObjDirection.x > 0)
            {   //change rotate direction
                angle *= -1;                        
            }

            _thisGOTransform.RotateAround(_thisGOTransform.position, upVector, angle);
            _currentObjDirection = VectorUtils.RotateVectorZ(_currentObjDirection, angle);
        
        }

    }
}
