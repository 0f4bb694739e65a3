/*
 * Bomb weapon on BaseGun: each shot spawns the bomb prefab at the gun and passes it the plane's
 * velocity, this gun's shared damage info, blast radius and arming delay.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class BombDropper : BaseGun
    {

        public GameObject _bombPrefab;

        public float _bombRadius = 3.0f;
        public float _safeTimeForBomb = 2.0f;


        // Use this for initialization
        void Start()
        {
            SetupDamageInfo();
            // Starting in the reload state means the first bomb can drop only after _reloadTime,
            // when the clip is filled.
            ReloadGun();
        }

        public override bool PerformShot()
        {
            if (IsGunReloading() == true)
            {
                return false;
            }

            PlaneController plane = gameObject.transform.root.GetComponent<PlaneController>();   
            Vector3 dropedObjVector;

            if (plane != null)
            {
                // The bomb inherits the velocity of the plane's last move; without a
                // PlaneController on the root it starts straight down at one unit per second,
                // before gravity.
                dropedObjVector = plane.GetCurrentSpeedVector();
            }
            else
            {
                dropedObjVector = new Vector3(0.0f, -1.0f, 0.0f);
            }


            GameObject newBomb = (GameObject)GameObject.Instantiate(_bombPrefab, gameObject.transform.position, Quaternion.identity);
            BombObject bombObj = newBomb.GetComponent<BombObject>();

            if (bombObj != null)
            {
                bombObj.SetSpeedVector(dropedObjVector);
                bombObj.SetDamageInfo(_damageInfo);
                bombObj._damageRadius = _bombRadius;
                bombObj._safeTime = _safeTimeForBomb;
            }

            return true;
        }
    }
}
