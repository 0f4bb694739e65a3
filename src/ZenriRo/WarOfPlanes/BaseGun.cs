/*
 * Shared firing loop for plane weapons: each frame it runs the subclass hook, advances any reload,
 * counts down the shot timer and, while enabled, asks PerformShot to fire, spending one round for
 * each true result. An empty clip starts a timed reload that refills it to _clipSize once
 * _reloadTime has passed. SetupDamageInfo builds one OldDamageInfo per gun, which subclasses hand
 * to every hit.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class BaseGun : MonoBehaviour
    {

        /// <summary>
        /// Left empty, it is filled in SetupDamageInfo with the root GameObject of this gun's
        /// hierarchy.
        /// </summary>
        public GameObject _damageOwner;
        public OldDamageInfo.DamageClassType _damageClass;

        public float _damage = 100.0f;
        public float _rateOfFire = 10.0f;
        public int _clipSize = 10;
        public float _reloadTime = 3.0f;

        protected float _timeToNextShot = 0.0f;
        protected OldDamageInfo _damageInfo = null;

        private float _reloadStartTime = 0.0f;
        private int _currentClipAmount = 0;

        private bool _isReloadState = false;
        private bool _isEnabled = false;

        // Use this for initialization
        void Start()
        {
            SetupDamageInfo();
        }

        // Update is called once per frame
        void Update()
        {
            GunUpdate();

            UpdateReloadGun();

            _timeToNextShot -= Time.deltaTime;

            // IsTimeForNextShot runs first and resets the timer whenever it is due, so the cadence
            // keeps running while the gun is disabled; at most one shot fires per frame.
            if (IsTimeForNextShot() == true && _isEnabled == true)
            {
                // A false result, which subclasses return while reloading, spends no ammo.
                if (PerformShot() == true)
                {
                    UpdateClip();
                }
            }
        }


        /// <summary>
        /// Damage, class and team are copied once here, so later changes to _damage or to the
        /// owner's team do not reach this OldDamageInfo.
        /// </summary>
        protected void SetupDamageInfo()
        {
            _damageInfo = new OldDamageInfo();
            _damageOwner = GetDamageOwner();

            _damageInfo._damageOwner = _damageOwner;
            _damageInfo._damageAmount = _damage;
            _damageInfo._damageClassID = _damageClass;
            _damageInfo._damageGroupID = FindDamageGroupForOwner(_damageOwner);
        }

        private GameObject GetDamageOwner()
        {
            if (_damageOwner == null)
            {
                return gameObject.transform.root.gameObject;
            }

            return _damageOwner;
        }

        private OldDamageInfo.DamageGroupType FindDamageGroupForOwner(GameObject damageOwner)
        {
            if (damageOwner == null)
            {
                return OldDamageInfo.DamageGroupType.NoGroup;
            }

            TeamIdentefier identefier = damageOwner.GetComponent<TeamIdentefier>();
            if (identefier != null)
            {
                return identefier.GetDamageGroupType();
            }

            return OldDamageInfo.DamageGroupType.NoGroup;
        }

        public void Enable(bool state)
        {
            _isEnabled = state;
        }

        public bool IsEnabled()
        {
            return _isEnabled;
        }

        public void ResetTimeToNextShot()
        {
            _timeToNextShot = 0;
        }

        /// <summary>
        /// The time left below zero is dropped rather than carried over, so intervals round up to
        /// whole frames: at 10 shots per second and 0.033 s frames the timer is still 0.001 after
        /// three frames and fires on the fourth, 0.133 s apart.
        /// </summary>
        private bool IsTimeForNextShot()
        {
            if (_timeToNextShot <= 0)
            {
                _timeToNextShot = 1.0f / _rateOfFire;
                return true;
            }

            return false;
        }

        private void UpdateReloadGun()
        {
            if (_isReloadState == false)
            {
                return;
            }

            // Elapsed time is measured from the Time.time stored by ReloadGun, so calling
            // ReloadGun again restarts the full wait.
            if ((Time.time - _reloadStartTime) < _reloadTime)
            {
                _isReloadState = true;
            }
            else
            {
                _currentClipAmount = _clipSize;
                _isReloadState = false;
            }
        }

        public bool IsGunReloading()
        {
            return _isReloadState;
        }

        /// <summary>
        /// Example: with _reloadTime 3 and a reload begun 1.2 s ago this returns 1.8; once that
        /// time has passed it stays at 0.
        /// </summary>
        public float GetRemainReloadTime()
        {
            float remainTime = _reloadTime - (Time.time - _reloadStartTime);

            if (remainTime < 0.0f)
            {
                remainTime = 0.0f;
            }

            return remainTime;
        }

        public int GetRemainAmmoCount()
        {
            return _currentClipAmount;
        }

        private void UpdateClip()
        {
            _currentClipAmount--;
            if (_currentClipAmount <= 0)
            {
                ReloadGun();
            }
        }

        public void ReloadGun()
        {
            _reloadStartTime = Time.time;
            _isReloadState = true;
        }

        public virtual bool PerformShot()
        {
            return true;
        }

        protected virtual void GunUpdate()
        {
        }
    }
}
