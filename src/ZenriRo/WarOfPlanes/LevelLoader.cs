/*
 * Loads a level through an intermediate loading screen. It registers, under the loading-screen
 * scene name, a callback that loads the requested level, then loads the loading screen itself with
 * PhotonNetwork.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class LevelLoader
    {
        private const string _loadingScreenSceneName = "LoadingScreen";

        public class LoadingCfg
        {
            public string levelName;
        }

        public static void Load(LoadingCfg loadingCfg)
        {
            OnLevelLoadAction.Add(_loadingScreenSceneName, () =>
            {
                PhotonNetwork.LoadLevel(loadingCfg.levelName);
            });

            PhotonNetwork.LoadLevel(_loadingScreenSceneName);
        }
    }
}
