using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// One achievement: progress towards targetVal, unlocked once reached, its crystal reward
    /// claimable once. Progress and claim are kept in PlayerPrefs beside the user profile.
    /// </summary>
    public class GameAchievement
    {
        private const string _savePrefix = "LocalUser_achievement_";

        public string id;
        public string description;
        public string iconName;
        public int targetVal;
        public int rewardHC;

        public int currentVal;
        public bool isClaimed;

        public GameAchievement(string id, int targetVal, int rewardHC)
        {
            this.id = id;
            this.targetVal = targetVal;
            this.rewardHC = rewardHC;
            description = "#achievement_" + id;
            iconName = "achievement_" + id;
        }

        public bool isUnlocked
        {
            get { return currentVal >= targetVal; }
        }

        public void LoadCurrentState()
        {
            currentVal = PlayerPrefs.GetInt(_savePrefix + id);
            isClaimed = PlayerPrefs.GetInt(_savePrefix + id + "_claimed") != 0;
        }

        public void SaveCurrentState()
        {
            PlayerPrefs.SetInt(_savePrefix + id, currentVal);
            PlayerPrefs.SetInt(_savePrefix + id + "_claimed", isClaimed ? 1 : 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Progress stops at the target; once unlocked it stays so.
        /// </summary>
        public void SetProgress(int value)
        {
            currentVal = Mathf.Clamp(value, currentVal, Mathf.Max(currentVal, targetVal));
            SaveCurrentState();
        }

        public bool IsReadyForClaim()
        {
            return isUnlocked && !isClaimed;
        }

        /// <summary>
        /// Marks the reward claimed and returns the crystals to credit; 0 when not ready or
        /// already claimed. The caller credits them (AchievementListElementUI adds them to
        /// Env.user.hcAmount).
        /// </summary>
        public int ClaimReward()
        {
            LoadCurrentState();
            if (!IsReadyForClaim())
                return 0;
            isClaimed = true;
            SaveCurrentState();
            return rewardHC;
        }
    }
}
