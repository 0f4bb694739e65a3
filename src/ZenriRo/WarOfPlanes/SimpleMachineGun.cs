/*
 * Hitscan gun on BaseGun: each shot casts one ray along the gun's forward axis with a random
 * vertical spread and applies the shared damage info to the OldDestructible of whatever it hits.
 * Its direct children are switched on while it can fire and off while reloading or disabled.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class SimpleMachineGun : BaseGun
    {

        public float rangeOfGun = 10.0f;
        public float spreadAngle = 10.0f;

        private float spreadAmount = 1.0f;

        // Use this for initialization
        void Start()
        {
            SetupDamageInfo();

            // Half the spread angle as a slope: 10 degrees gives tan 5° ≈ 0.087, the largest local
            // y offset added to a unit forward vector.
            spreadAmount = Mathf.Tan(Mathf.Deg2Rad * spreadAngle / 2.0f);
            ReloadGun();
        }

        public override bool PerformShot()
        {
            if (IsGunReloading() == true)
            {
                EnableChildrenObjects(false);
                return false;
            }

            EnableChildrenObjects(true);
            Vector3 spread = transform.TransformDirection(Vector3.forward + new Vector3(0.0f, Random.Range(-spreadAmount, spreadAmount), 0.0f));
            Debug.DrawRay(transform.position, spread, new Color(1.0f, 1.0f, 0.0f));

            RaycastHit hit;
            if (Physics.Raycast(transform.position, spread, out hit, rangeOfGun))
            {
                Debug.DrawLine(transform.position, hit.point, new Color(1.0f, 1.0f, 0.0f));
                OldDestructible destructible = OldDestructible.GetDestructibleForObject(hit.collider.gameObject);

                if (destructible != null)
                {
                    destructible.GetHit(_damageInfo, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
                }
            }
           

            // A miss still counts, so every shot outside reload spends one round.
            return true;
        }

        protected override void GunUpdate()
        {
            if (IsEnabled() == false)
            {
                EnableChildrenObjects(false);
            }
        }

        private void EnableChildrenObjects(bool enable)
        {
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetActive(enable);
            }
        }
    }
}
