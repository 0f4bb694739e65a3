/*
 * Reports a score to the platform's Social leaderboard when the local user is signed in. Only
 * BestVP maps to a leaderboard id; any other name leaves the id empty, and nothing is sent.
 */
namespace ZenriRo.WarOfPlanes
{
    public class LeaderBoardController
    {
        public static void SubmitScores(LeaderboardName name, float value)
        {
            if (UnityEngine.Social.localUser.authenticated)
            {
                string myGPGSleaderBoardKeyID = string.Empty;

                switch (name)
                {
                    case LeaderboardName.BestVP:
                        {
                            myGPGSleaderBoardKeyID = "YOUR_LEADERBOARD_ID";
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                if (!string.IsNullOrEmpty(myGPGSleaderBoardKeyID))
                {
                    // The value is truncated to a whole number, so 12.9 becomes 12. The callback
                    // only logs the outcome.
                    UnityEngine.Social.ReportScore((long)value, myGPGSleaderBoardKeyID,
                            (bool success) => { UnityEngine.Debug.Log("Score sent to " + myGPGSleaderBoardKeyID + " : " + success); });
                }
            }
        }
    }
}
