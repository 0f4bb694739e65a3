using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// The own component of the network prefab "System/Planes/planeRoot". On every client it reads
    /// the instantiation data Player.Spawn sends [player id, plane config id, upgrades, bot config
    /// id], builds the plane on this object and hands it to its player. A bot's plane also gets its
    /// BotController.
    /// </summary>
    public class PlaneRoot : MonoBehaviour
    {
        private bool _built = false;

        private void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            Build();
        }

        private void Start()
        {
            Build();
        }

        private void Build()
        {
            PhotonView view = GetComponent<PhotonView>();
            if (_built || view == null || view.instantiationData == null)
                return;
            _built = true;

            object[] data = view.instantiationData;
            int playerId = (int)data[0];
            string planeCfgId = (string)data[1];
            string upgrades = (string)data[2];
            string botCfgId = (string)data[3];

            PlaneCfg cfg = Env.configs.GetUpgradedPlaneCfg(planeCfgId, upgrades);
            PlaneConstructor.Construct(new PlaneConstructor.ConstructionProfile() { context = PlaneConstructor.ConstructionContext.Battle, planeCfg = cfg }, transform);
            WarPlane plane = GetComponent<WarPlane>();
            view.observed = plane;

            if (!string.IsNullOrEmpty(botCfgId))
            {
                BotController bot = gameObject.AddComponent<BotController>();
                bot.SetParameters(Env.configs.GetConfig<BotCfg>(botCfgId));
            }

            IPlayer player = Env.game.activeGameMode != null ? Env.game.activeGameMode.GetPlayer(playerId) : null;
            if (player == null)
            {
                Debug.LogError("PlaneRoot: no player with id " + playerId);
                return;
            }
            player.warPlane = plane;
        }
    }
}
