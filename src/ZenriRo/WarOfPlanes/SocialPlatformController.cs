using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Makes Google Play Games the Social backend and signs the local user in.
    /// </summary>
    public class SocialPlatformController
    {
        private static SocialPlatformController _instance;
        public static SocialPlatformController instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SocialPlatformController();
                return _instance;
            }
        }

        public void InitSocialPlatform()
        {
            GooglePlayGames.PlayGamesPlatform.Activate();
            if (!Social.localUser.authenticated)
                Social.localUser.Authenticate((bool success) => { Debug.Log("Social sign in: " + success); });
        }
    }
}
