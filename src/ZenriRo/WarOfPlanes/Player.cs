/*
 * Implements IPlayer: keeps a player's identity, plane configuration and the WarPlane currently
 * bound to it, forwarding that plane's destruction as warPlaneDestroyedEvent. Setting planeCfg or
 * planeUpgradesString recomputes finalPlaneCfg from both through Env.configs. Assigning warPlane
 * unbinds the previous plane and binds the new one, then reports the change. Spawn creates the
 * network plane object and passes the player id and configuration as instantiation data.
 */
using System;

namespace ZenriRo.WarOfPlanes
{
    public class Player : IPlayer
    {
        private PlaneCfg _planeCfg = null;
        private string _planeUpgradesString = String.Empty;

        private WarPlane _warPlane = null;

        public event Action<IPlayer, WarPlane> warPlaneChangedEvent;
        public event Action<IPlayer, int> warPlaneDestroyedEvent;

        public Player(int id, ITeam team)
        {
            this.id = id;
            this.team = team;
        }

        public int id { get; private set; }

        public int ownerId { get; set; }
        public int spawnPointIdx { get; set; }

        public bool isVirtual { get; private set; }
        public bool isLocal { get; private set; }

        public string name { get; set; }
        public bool isBot
        {
            get
            {
                // ownerId defaults to 0, so a player counts as a bot until a positive owner id is
                // assigned.
                return this.ownerId <= 0;
            }
        }

        public PlaneCfg planeCfg
        {
            get
            {
                return _planeCfg;
            }
            set
            {
                _planeCfg = value;
                // Each setter triggers a rebuild, so setting both values rebuilds twice; the later
                // rebuild sees both.
                UpdateFinalPlaneCfg();
            }
        }

        public PlaneCfg finalPlaneCfg
        {
            get; private set;
        }

        public string planeUpgradesString
        {
            get { return _planeUpgradesString; }
            set
            {
                _planeUpgradesString = value;
                UpdateFinalPlaneCfg();
            }
        }

        public string botCfgId { get; set; }

        public ITeam team { get; private set; }

        public WarPlane warPlane
        {
            get
            {
                return _warPlane;
            }
            set
            {
                // Reassigning the same plane does nothing and raises no event.
                if (_warPlane != value)
                {
                    if (_warPlane != null)
                    {
                        // Unbinds the old plane before binding the new one, so one PlaneDestroyed
                        // subscription exists at a time.
                        _warPlane.owner = null;
                        _warPlane.destructible.destroyedEvent -= PlaneDestroyed;
                    }
                    WarPlane prevPlane = _warPlane;
                    _warPlane = value;
                    if (_warPlane != null)
                    {
                        // Setting owner also updates the plane's team layers and its weapon
                        // controller's owner.
                        _warPlane.owner = this;
                        _warPlane.destructible.destroyedEvent += PlaneDestroyed;
                    }

                    // The event receives the previous plane, which is null on first assignment.
                    if (warPlaneChangedEvent != null)
                        warPlaneChangedEvent.Invoke(this, prevPlane);
                }
            }
        }

        public void Spawn(PlayerSpawnParameters spawnParams)
        {
            // Bots become scene objects that belong to the room, while human planes are created
            // through PhotonNetwork.Instantiate by the calling client; both get the same data
            // array.
            if(this.isBot)
                PhotonNetwork.InstantiateSceneObject( "System/Planes/planeRoot",
                    UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity, 0,
                    new object[] { this.id, this.planeCfg.id, this.planeUpgradesString, this.botCfgId } );
            else
                PhotonNetwork.Instantiate( "System/Planes/planeRoot",
                    UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity, 0,
                    new object[] { this.id, this.planeCfg.id, this.planeUpgradesString, this.botCfgId } );
        }

        public void Destroy()
        {
            // Goes through the warPlane setter, so the plane is unbound and warPlaneChangedEvent
            // fires with it as the previous plane.
            warPlane = null;
        }

        void PlaneDestroyed(IDestructible planeDestructible, int destroyerActorId)
        {
            if (warPlaneDestroyedEvent != null)
                warPlaneDestroyedEvent.Invoke(this, destroyerActorId);
        }

        private void UpdateFinalPlaneCfg()
        {
            // A null base configuration yields a null final configuration whatever the upgrade
            // string holds.
            finalPlaneCfg = _planeCfg != null ? Env.configs.GetUpgradedPlaneCfg( _planeCfg, _planeUpgradesString ) : null;
        }
    }
}
