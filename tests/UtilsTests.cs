/*
 * Checks two helpers outside the shop: scene loads that pass through the loading screen and run
 * one-shot load actions, and achievement progress, claiming, and its saving to the persistent data
 * folder. Both tests reset the engine host first.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZenriRo;
using ZenriRo.WarOfPlanes;

public class UtilsTests
{
    [Fact]
    public void LoadSceneBehindTheLoadingScreen()
    {
        EngineHost.Reset();
        int runs = 0;
        string levelAtRun = null;
        // The action registered for AchievementsUI runs once, on the first load only, and sees the
        // target scene already loaded.
        OnLevelLoadAction.Add("AchievementsUI", () => { runs++; levelAtRun = Application.loadedLevelName; });

        LevelLoader.Load(new LevelLoader.LoadingCfg { levelName = "AchievementsUI" });
        // Two frames cover the loading screen and then the target scene.
        EngineHost.RunFrames(2);
        LevelLoader.Load(new LevelLoader.LoadingCfg { levelName = "AchievementsUI" });
        EngineHost.RunFrames(2);

        Assert.Equal(new[] { "LoadingScreen", "AchievementsUI", "LoadingScreen", "AchievementsUI" }, EngineHost.loadedLevels);
        Assert.Equal(1, runs);
        Assert.Equal("AchievementsUI", levelAtRun);
    }

    [Fact]
    public void ReportAchievementProgress()
    {
        EngineHost.Reset();
        EngineHost.persistentDataPath = Directory.CreateTempSubdirectory("utils").FullName;
        AchievementsController achievements = AchievementsController.instance;
        GameAchievement wins = achievements.achievements["win_10_battle"];

        // Nine of ten wins leaves the achievement locked; the tenth unlocks it and makes one
        // reward claimable.
        achievements.AddToAchievement("win_10_battle", 9);
        Assert.Equal(0, achievements.GetUnClaimedAchievementsCount());
        achievements.AddToAchievement("win_10_battle", 1);
        Assert.True(wins.isUnlocked);
        Assert.Equal(1, achievements.GetUnClaimedAchievementsCount());

        int crystals = Env.user.hcAmount;
        Env.user.hcAmount += wins.ClaimReward();
        // A second claim adds nothing, so crystals rise by rewardHC exactly once.
        Env.user.hcAmount += wins.ClaimReward();
        Assert.Equal(crystals + wins.rewardHC, Env.user.hcAmount);
        Assert.Equal(0, achievements.GetUnClaimedAchievementsCount());

        string folder = EngineHost.persistentDataPath;
        // Resetting the host while keeping the folder shows that the progress of 10 and the
        // claimed flag are read back from disk.
        EngineHost.Reset();
        EngineHost.persistentDataPath = folder;
        wins.LoadCurrentState();
        Assert.Equal(10, wins.currentVal);
        Assert.True(wins.isClaimed);
    }
}
