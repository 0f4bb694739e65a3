/*
 * Plain data record carrying one player's ids, team, name, plane, upgrade and bot configuration
 * strings.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class NewPlayerInfo
    {
        public int id = 0;
        public int photonId = 0;
        public int teamId = 0;
        public string name;
        public string planeGfgName;
        public string planeUpgradesGfgIds;
        public bool isUserPlane = false;
        public string botCfg;
    }
}
