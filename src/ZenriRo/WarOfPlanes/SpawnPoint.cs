/*
 * Spawns one plane at this object's position and rotation. It finds the PlaneCollections object by
 * name, reads the stats entry from the XML resource and instantiates the prefab chosen by the
 * stats' model index. Health, flight, weapon and name values go onto the new plane's components
 * right after Instantiate, before their Start methods run, so each Start uses the configured
 * values.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class SpawnPoint : MonoBehaviour
    {
        private PlaneCollections planeCollection;

        // Use this for initialization
        void Start()
        {
            GameObject collectionObject = GameObject.Find("zPlanesCollection");
            if (collectionObject != null)
            {
                planeCollection = collectionObject.GetComponent<PlaneCollections>();
            }
            else
            {
                Debug.LogError("zPlanesCollection object is expected");
                // Disabling stops the component, and the return skips spawning, which needs
                // planeCollection.
                this.enabled = false;
                return;
            }

            PlaneStats usPlaneStat = new PlaneStats();
            // The stats file ships in Resources (planes.xml loads as a TextAsset), and the entry
            // named "jap_1" is the only one spawned here.
            usPlaneStat.LoadStatsFromXMLByName(((TextAsset)Resources.Load("Configs/XML/Planes/planes")).text, "jap_1");
            SpawnPlaneWithStats(usPlaneStat);

        }

        // Update is called once per frame
        void Update()
        {
        }

        public GameObject SpawnPlaneWithStats(PlaneStats stats)
        {
            // A model index outside the collection falls back to the first prefab, with an error
            // logged by GetPlaneByIndex.
            GameObject newPlane = (GameObject)GameObject.Instantiate(planeCollection.GetPlaneByIndex(stats.GetGeneralParams().model3DIndex), gameObject.transform.position,
                                                                gameObject.transform.rotation);

            if (newPlane != null)
            {
                SetHealthStats(newPlane, stats.GetHealth());
                SetControlStats(newPlane, stats.GetControlsParams());
                SetMachineGunStats(newPlane, stats.GetMachineGunParams());
                SetBombDropperStats(newPlane, stats.GetBombDropperParams());
                SetNameInGUI(newPlane, stats.GetGeneralParams().nameOfPlane);

            }


            return newPlane;
        }

        private void SetControlStats(GameObject plane, PlaneStats.PlaneControlStats stats)
        {

            PlaneController planeController = plane.GetComponent<PlaneController>();

            if (planeController != null)
            {
                planeController._airFriction = stats.airFriction;
                planeController._burrelRollSpeed = stats.burrelRollSpeed;
                planeController._maxSpeed = stats.maxSpeed;
                planeController._minSpeed = stats.minSpeed;
                // PlaneController.Start halves _maxSpeed for the starting speed, so these limits
                // also shape the first frame's speed.
                planeController._rotationSpeed = stats.rotateSpeed;

                planeController._compensatedGravity = stats.compensatedGravity;
                planeController._upDirectionGravityCompensation = stats.upDirectionGravityCoeff;
            }

        }

        private void SetHealthStats(GameObject plane, float health)
        {

            OldDestructible planeDestructible = plane.GetComponent<OldDestructible>();

            if (planeDestructible != null)
            {
                planeDestructible._health = health;
                // Example: health 250 gives a low-health threshold of 100, below which
                // OldDestructible attaches its low-life effect.
                planeDestructible._lowHealth = health * 0.4f;
            }
        }

        private void SetMachineGunStats(GameObject plane, PlaneStats.PlaneMachineGun stats)
        {
            // GetComponentInChildren returns the first match, which may be on the root itself, so
            // only one machine gun per plane receives these stats.
            SimpleMachineGun gun = plane.GetComponentInChildren<SimpleMachineGun>();

            if (gun != null)
            {
                gun._clipSize = stats.baseParam.clipSize;
                gun._damage = stats.baseParam.damagePerShot;
                gun._rateOfFire = stats.baseParam.rateOfFire;
                gun._reloadTime = stats.baseParam.reloadTime;

                gun.rangeOfGun = stats.rangeOfGun;
                // These are set before SimpleMachineGun.Start turns spreadAngle into spreadAmount,
                // and before SetupDamageInfo copies _damage.
                gun.spreadAngle = stats.spreadAngle;
            }

        }

        private void SetBombDropperStats(GameObject plane, PlaneStats.PlaneBombDropper stats)
        {
            BombDropper dropper = plane.GetComponentInChildren<BombDropper>();

            if (dropper != null)
            {
                dropper._clipSize = stats.baseParam.clipSize;
                dropper._damage = stats.baseParam.damagePerShot;
                dropper._rateOfFire = stats.baseParam.rateOfFire;
                dropper._reloadTime = stats.baseParam.reloadTime;

                // BombDropper copies these onto each bomb it drops.
                dropper._bombRadius = stats.explosionRadius;
                dropper._safeTimeForBomb = stats.safeTimer;
            }
        }

        private void SetNameInGUI(GameObject plane, string name)
        {
            Component[] cSpawnGUIObjs = plane.GetComponentsInChildren<SpawnFloatingGUIObject>();

            // Every floating-label spawner on the plane gets the name, not only the first.
            foreach (SpawnFloatingGUIObject spawner in cSpawnGUIObjs)
            {
                if (spawner != null)
                {
                    spawner._floatingText = name;
                }
            }
        }


    }
}
