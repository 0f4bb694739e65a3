/*
 * Holds one instance of each screen model, created along with the manager and exposed through
 * read-only properties, so every caller shares the same models and their bindings.
 */
using UnityEngine;


namespace ZenriRo.WarOfPlanes
{
	public class GUIManager
	{
		private GUIShopModel _shop = new GUIShopModel();
        public GUIShopModel shop
        {
            get { return _shop; }
        }

        private GUIMatchmakingModel _matchmaking = new GUIMatchmakingModel();
		public GUIMatchmakingModel matchmaking
		{
			get { return _matchmaking; }
		}

        private GUIMissionsModel _missionSelect = new GUIMissionsModel();
        public GUIMissionsModel missionSelect
        {
            get { return _missionSelect; }
        }

        private GUIAchievementsModel _ahievements = new GUIAchievementsModel();
        public GUIAchievementsModel achievements
        {
            get { return _ahievements;  }
        }

        private GUIPostMatchModel _postMatch = new GUIPostMatchModel();
        public GUIPostMatchModel postMatch{
            get { return _postMatch; }
        }


		/// <summary>
		/// Calls OnStart on the shop, matchmaking and mission-select models, in that order. The
		/// base OnStart is empty, so any work it does comes from overrides.
		/// </summary>
		public void Init()
		{
			_shop.OnStart();
			_matchmaking.OnStart();
            _missionSelect.OnStart();
		}
	}
}
