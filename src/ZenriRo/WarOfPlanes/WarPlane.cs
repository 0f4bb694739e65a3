/*
 * Binds a plane object's parts to its owner and reacts to destruction and border hits. Setting
 * owner moves the plane and its children onto a layer chosen by the owner's team and passes the
 * owner to the weapon controller. The flightController and destructible setters move this plane's
 * handlers from the old instance to the new one. Destruction hides the visual and disables flight
 * and weapons, and a bottom border hit from the flight controller destroys the plane through its
 * destructible. Photon serialization is forwarded to the flight controller, so that must be
 * assigned first.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class WarPlane : MonoBehaviour
    {
        public PlaneCfg constructionCfg { get; set; }

        private IPlayer _ownerPlayer = null;
        public IPlayer owner
        {
            get
            {
                return _ownerPlayer;
            }
            set
            {
                _ownerPlayer = value;
                // A null owner, a missing team or TeamNames.None leaves the TeamNone layer.
                int newLayer = LayerMask.NameToLayer("TeamNone");
                if (_ownerPlayer != null && _ownerPlayer.team != null
                    && _ownerPlayer.team.teamName != TeamNames.None)
                {
                    switch (_ownerPlayer.team.teamName)
                    {
                        case TeamNames.Team1: newLayer = LayerMask.NameToLayer("Team1"); break;
                        case TeamNames.Team2: newLayer = LayerMask.NameToLayer("Team2"); break;
                    }
                }
                // The result includes this object itself, but by default not inactive children,
                // which keep their old layer.
                Transform[] transforms = GetComponentsInChildren<Transform>();
                foreach(Transform t in transforms)
                {
                    t.gameObject.layer = newLayer;
                }
                this.gameObject.layer = newLayer;

                // The weaponController setter does not push the owner, so a weapon controller
                // assigned after owner keeps its previous ownerPlayer.
                if (_weaponController != null)
                    _weaponController.ownerPlayer = _ownerPlayer;
            }
        }

        private PlaneMovementController _flightController = null;
        public PlaneMovementController flightController
        {
            get
            {
                return _flightController;
            }
            set
            {
                // The handler is unsubscribed from the previous controller so it never listens to
                // two at once.
                if (_flightController != null)
                    _flightController.onBorderHit -= OnBorderHit;

                _flightController = value;
                if (_flightController != null)
                    _flightController.onBorderHit += OnBorderHit;
            }
        }

        private WeaponController _weaponController = null;
        public WeaponController weaponController
        {
            get { return _weaponController; }
            set { _weaponController  = value; }
        }

        private Destructible _destructible = null;
        public Destructible destructible
        {
            get
            {
                return _destructible;
            }
            set
            {
                // The same swap applies here; Player also subscribes to this destructible, so one
                // destruction runs both handlers.
                if (_destructible != null)
                    _destructible.destroyedEvent -= OnPlaneDestroyed;

                _destructible = value;
                if (_destructible != null)
                    _destructible.destroyedEvent += OnPlaneDestroyed;
            }
        }

        private Transform _visual = null;
        public Transform visual
        {
            get { return _visual; }
            set { _visual = value; }
        }

        void OnPhotonSerializeView(PhotonStream data, PhotonMessageInfo msgInfo)
        {
            _flightController.OnPhotonSerializeView(data, msgInfo);
        }

        void OnPlaneDestroyed(IDestructible d, int destroyerActorId)
        {
            if (_visual != null)
                _visual.gameObject.SetActive(false);
            if (_flightController != null)
                _flightController.enabled = false;
            if (_weaponController != null)
            {
                // Both weapon slots stop firing before the controller is disabled.
                _weaponController.StopFire(WeaponSlot.Gun);
                _weaponController.StopFire(WeaponSlot.Bomb);
                _weaponController.enabled = false;
            }
        }

        /// <summary>
        /// Called through the subscription made in the flightController setter.
        /// </summary>
        private void OnBorderHit(LevelBorders.HitInfo hit)
        {
            // Only a pure Bottom hit with the start at or below the bottom border destroys the
            // plane. A combined flag such as Bottom|Left fails the == test. With no owner, the
            // destroyer id is -1.
            if (hit.hitBorders == LevelBorders.HitInfo.HitBorders.Bottom
                && hit.toBordersDistances.y <= 0.0f && _destructible != null)
            {
                _destructible.Destruct(_ownerPlayer != null ? _ownerPlayer.id : -1);
            }
        }
    }
}
