/*
 * Health holder for anything that can be hit. Every GetHit overload ends in the float version,
 * which lowers _health and spawns a hit effect when the point is on screen. The OldDamageInfo
 * versions first scale damage by the team and class multiplier arrays and drop hits that come out
 * at zero or below. Each frame Update removes the object once health reaches zero and attaches a
 * low-health effect once.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class OldDestructible : MonoBehaviour
    {

        /// <summary>
        /// Indexed by the integer value of DamageGroupType and DamageClassType; an array too short
        /// for an index leaves the damage unscaled.
        /// </summary>
        public float[] _damageMatrix_Team;
        public float[] _damageMatrix_Class;

        public float _health = 100.0f;
        public float _lowHealth = 30.0f;
        public bool _isDestructible = true;
        public bool _useRootObject = false;
        public bool _disableInsteadDestroy = true;

        public GameObject _hitEffect;
        public GameObject _destroyEffect;

        public GameObject _lowLifeEffect;

        private GameObject _thisRoot;
        private GameObject _lowLifeEffectInstance;

        private OldDamageInfo _lastHitInfo;

        // Use this for initialization
        void Start()
        {
            SetRootObject();
        }

        // Update is called once per frame
        void Update()
        {
            CheckIsDestroyed();
            SpawnLowHealthEffect();
        }

        private void SetRootObject()
        {
            if (_useRootObject == true)
            {
                // Effects and the GetHit overloads without a position are placed at _thisRoot.
                _thisRoot = transform.root.gameObject;
            }
            else
            {
                _thisRoot = gameObject;
            }
        }

        private void CheckIsDestroyed()
        {
            if (_isDestructible == false)
            {
                return;
            }

            if (_health <= 0)
            {
                if (_destroyEffect != null)
                {
                    Instantiate(_destroyEffect, _thisRoot.transform.position, _thisRoot.transform.rotation);
                }

                if (_disableInsteadDestroy == true)
                {
                    // Only the GameObject holding this component is disabled or destroyed, even
                    // when _thisRoot is the hierarchy root; either branch ends its Update calls,
                    // so the destroy effect spawns once.
                    gameObject.SetActive(false);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        private void SpawnLowHealthEffect()
        {
            if (_isDestructible == false)
            {
                return;
            }

            // The instance check keeps it to one effect, parented to _thisRoot so it follows the
            // object.
            if (_health < _lowHealth &&
                _lowLifeEffectInstance == null &&
                _lowLifeEffect != null)
            {
                _lowLifeEffectInstance = (GameObject)Instantiate(_lowLifeEffect, _thisRoot.transform.position, _thisRoot.transform.rotation);
                _lowLifeEffectInstance.transform.parent = _thisRoot.transform; 
            }
        }


        /// <summary>
        /// There is no sign check here: a negative hitAmount raises health.
        /// </summary>
        public void GetHit(float hitAmount, Vector3 hitPosition, Quaternion hitOrientation)
        {
            _health -= hitAmount;

            if (_hitEffect != null)
            {
                if (IsPointVisible(hitPosition))
                {
                    Instantiate(_hitEffect, hitPosition, hitOrientation);
                }
            }
        }

        public void GetHit(float hitAmount)
        {
            GetHit(hitAmount, _thisRoot.transform.position, _thisRoot.transform.rotation);
        }

        public void GetHit(OldDamageInfo damage, Vector3 hitPosition, Quaternion hitOrientation)
        {
            float damageAmount = GetDamageAmountAfterDamageMatrixes(damage);

            // Hits scaled to zero or below leave health, the hit effect and _lastHitInfo
            // untouched.
            if (damageAmount > 0.0f)
            {
                _lastHitInfo = damage;
                GetHit(damageAmount, hitPosition, hitOrientation);
            }
        }

        public void GetHit(OldDamageInfo damage)
        {
            GetHit(damage, _thisRoot.transform.position, _thisRoot.transform.rotation);
        }

        public float GetCurrentHealth()
        {
            return _health;
        }

        public float GetLowHealthLevel()
        {
            return _lowHealth;
        }

        public static OldDestructible GetDestructibleForObject(GameObject destrObject)
        {
            // The root is checked first, so a collider on any child of a plane resolves to the
            // plane's own OldDestructible; the object itself is checked only if the root has none.
            OldDestructible destructible = destrObject.transform.root.GetComponent<OldDestructible>();

            if (destructible == null)
            {
                destructible = destrObject.GetComponent<OldDestructible>();
            }
            
            return destructible;
        }

        private bool IsPointVisible(Vector3 point)
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(point);

            // WorldToScreenPoint gives pixels, so this accepts only points strictly inside the
            // main camera's view rectangle.
            if (screenPos.x > 0.0f && screenPos.x < Camera.main.pixelWidth &&
                screenPos.y > 0.0f && screenPos.y < Camera.main.pixelHeight)
            {
                return true;
            }

            return false;
        }


        private float GetDamageAmountAfterDamageMatrixes(OldDamageInfo damage)
        {
            float damageAmount = damage._damageAmount;

            // Example: 100 damage from Team_B (index 2) with team array [1, 1, 0.5] and class
            // array [1, 1, 2] for Bomb gives 100 × 0.5 × 2 = 100; an empty or two-element team
            // array skips the team factor.
            if (_damageMatrix_Team.Length > (int)damage._damageGroupID &&
               _damageMatrix_Team.Length != 0)
            {
                damageAmount = damageAmount * _damageMatrix_Team[(int)damage._damageGroupID];
            }

            if (_damageMatrix_Class.Length > (int)damage._damageClassID &&
                _damageMatrix_Class.Length != 0)
            {
                damageAmount = damageAmount * _damageMatrix_Class[(int)damage._damageClassID];
            }

            return damageAmount;
        }
    }
}
