/*
 * Holds the game's fixed table of achievements, each with an id, a target and a crystal reward, in
 * one lazily made shared instance. Before an achievement is read or changed, its saved state is
 * reloaded, so every call works on the stored progress and not on a stale copy. Callers either add
 * to progress or set it to an absolute value. They can also count the achievements ready to claim,
 * or report the unlocked ones to the social platform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// The game's achievements by id. Progress is read from and written to PlayerPrefs on every
    /// change, so the profile in PlayerPrefs is what counts.
    /// </summary>
    public class AchievementsController
    {
        private static AchievementsController _instance;
        /// <summary>
        /// The instance is created on first access, and its constructor then fills the table.
        /// </summary>
        public static AchievementsController instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AchievementsController();
                return _instance;
            }
        }

        /// <summary>
        /// Keyed by achievement id. Callers pass these same ids as strings.
        /// </summary>
        public Dictionary<string, GameAchievement> achievements = new Dictionary<string, GameAchievement>();

        /// <summary>
        /// Dictionary.Add throws on a repeated id, so every id in this list must be unique.
        /// </summary>
        private AchievementsController()
        {
            // id, target, crystals
            Add(new GameAchievement("win_1_battle", 1, 5));
            Add(new GameAchievement("win_10_battle", 10, 15));
            Add(new GameAchievement("win_100_battle", 100, 50));
            Add(new GameAchievement("lose_1_battle", 1, 2));
            Add(new GameAchievement("lose_100_battle", 100, 25));
            Add(new GameAchievement("destroy_1_plane", 1, 5));
            Add(new GameAchievement("destroy_20_plane", 20, 15));
            Add(new GameAchievement("destroy_50_plane", 50, 30));
            Add(new GameAchievement("destroy_1_building", 1, 5));
            Add(new GameAchievement("destroy_20_building", 20, 15));
            Add(new GameAchievement("destroy_50_building", 50, 30));
            Add(new GameAchievement("destroy_your_plane", 1, 2));
            Add(new GameAchievement("upgrade_1_time", 1, 5));
            Add(new GameAchievement("upgrade_3_time", 3, 10));
            Add(new GameAchievement("buy_1_new_plane", 1, 5));
            Add(new GameAchievement("buy_3_new_plane", 3, 15));
            Add(new GameAchievement("buy_tier_2_plane", 2, 10));
            Add(new GameAchievement("get_level_2", 2, 5));
            Add(new GameAchievement("get_level_3", 3, 5));
            Add(new GameAchievement("get_level_5", 5, 10));
            Add(new GameAchievement("get_level_10", 10, 25));
        }

        private void Add(GameAchievement achievement)
        {
            achievements.Add(achievement.id, achievement);
        }

        /// <summary>
        /// Every public member goes through this method, so each use starts by reloading the
        /// achievement's saved state. An unknown id only logs a warning and returns null, and the
        /// callers then change nothing.
        /// </summary>
        private GameAchievement GetLoaded(string id)
        {
            GameAchievement achievement;
            if (!achievements.TryGetValue(id, out achievement))
            {
                Debug.LogWarning("Unknown achievement " + id);
                return null;
            }
            achievement.LoadCurrentState();
            return achievement;
        }

        /// <summary>
        /// Adds to the freshly loaded value. For example, a stored 7 plus an amount of 3 calls
        /// SetProgress(10).
        /// </summary>
        public void AddToAchievement(string id, int amount)
        {
            GameAchievement achievement = GetLoaded(id);
            if (achievement != null)
                achievement.SetProgress(achievement.currentVal + amount);
        }

        /// <summary>
        /// Sets progress to value (a level or a tier reached); it never goes back.
        /// </summary>
        public void UpdateAchievement(string id, int value)
        {
            GameAchievement achievement = GetLoaded(id);
            if (achievement != null)
                achievement.SetProgress(value);
        }

        /// <summary>
        /// Every entry is reloaded before it is checked. The ids come from the table itself, so the
        /// lookup here always finds its achievement.
        /// </summary>
        public int GetUnClaimedAchievementsCount()
        {
            int count = 0;
            foreach (var achievement in achievements)
            {
                if (GetLoaded(achievement.Key).IsReadyForClaim())
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Reports every unlocked achievement to the signed-in social platform.
        /// </summary>
        public void UpdateAllAchievementsForSocial()
        {
            // Nothing is reported unless a user is signed in. Each unlocked achievement is sent as
            // 100 percent on every call, and the result callback ignores whether the report
            // succeeded.
            if (!Social.localUser.authenticated)
                return;
            foreach (var achievement in achievements)
            {
                if (GetLoaded(achievement.Key).isUnlocked)
                    Social.ReportProgress(achievement.Key, 100.0, (bool success) => { });
            }
        }
    }
}
