/*
 * Each test reaches the achievements screen from a booted shop, changing the profile or the
 * sign-in state in the callback before the button is tapped. It then finds rows by their
 * description text and checks their labels, progress bar and claim button, the shop badge, and
 * what the Play Games host records.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;
using static ScreenKit;

// The achievements screen (scene "AchievementsUI", root "AchievementsUIRoot"): GUIAchievementsModel
// and its rows (AchievementListElementUI) over AchievementsController, reached from the shop.
public class AchievementsTests
{
    /// <summary>Boots to the shop, runs atShop there, then taps the achievements button.</summary>
    static GameObject Achievements(System.Action atShop)
    {
        GameObject shop = Boot();
        atShop();
        Find<dfControl>(shop, "AchievementsButton").DoClick();
        // This is checked straight after the tap, so the Loading... popup must already be showing
        // before the test waits for the achievements screen.
        Assert.Equal("Loading...", Text("WaitingPopup"));
        return Shown("AchievementsUI");
    }

    static AchievementListElementUI Row(GameObject screen, string description)
    {
        // Single throws unless exactly one row has this description, so a duplicate or missing
        // achievement fails the test here.
        return screen.GetComponentsInChildren<AchievementListElementUI>().Single(r => r.descriptionLabel.Text == description);
    }

    [Fact]
    public void ScreenListsEveryAchievementWithItsProgress()
    {
        // When sign-in is refused the player stays signed out: the SystemSprite is dimmed to 0.3
        // (a signed-in player sees 1, below) and the score help label is visible.
        GameObject screen = Achievements(() => GooglePlayGames.PlayGamesPlatform.hostSignInRefused = true);
        Assert.Equal(21, screen.GetComponentsInChildren<AchievementListElementUI>().Length);
        AchievementListElementUI row = Row(screen, "Upgrade planes 3 times");
        Assert.Equal("10", row.hcAmountLabel.Text);
        Assert.Equal(3f, row.achievementProgress.MaxValue);
        Assert.False(row.claimButton.IsVisible);
        Assert.Equal(0.3f, Find<dfTextureSprite>(screen, "SystemSprite").Opacity);
        Assert.True(Find<dfLabel>(screen, "ScoreHelpLabel").IsVisible);
    }

    [Fact]
    public void RewardIsClaimedOnce()
    {
        AchievementListElementUI row = Row(Achievements(() => Env.user.currentXP = 101), "Reach level 2");
        Assert.True(row.claimButton.DoMouseDown());
        Assert.Equal(10 + 2 + 5, Env.user.hcAmount);
        Assert.True(row.finishedLabel.IsVisible);
        Assert.False(row.claimButton.DoMouseDown());
        Assert.Equal(0, AchievementsController.instance.GetUnClaimedAchievementsCount());
    }

    [Fact]
    public void ProgressReportedByTheGameShowsOnTheShopBadge()
    {
        Tap(Achievements(() => Env.user.currentXP = 301), "BackButton");
        GameObject shop = Shown("Planes_Shop_UI");
        Assert.True(Find<dfSprite>(shop, "AchievementsCountBadge").IsVisible);
        // With 301 XP, two achievements are left unclaimed, and the badge counts them once the
        // player is back in the shop.
        Assert.Equal("2", Label(shop, "AchievementsCountLabel"));
    }

    [Fact]
    public void SignedInPlayerOpensTheLeaderboardAndTheBestVPIsSubmitted()
    {
        GameObject screen = Achievements(SocialPlatformController.instance.InitSocialPlatform);
        Tap(screen, "LeaderBoardsButton");
        Assert.Equal("leaderboard", GooglePlayGames.PlayGamesPlatform.hostShownUI);
        Assert.Equal(1f, Find<dfTextureSprite>(screen, "SystemSprite").Opacity);
        Env.user.victoryPointsAmount = 1200;
        LeaderBoardController.SubmitScores(LeaderboardName.BestVP, Env.user.victoryPointsAmount);
        Assert.Equal(1200, GooglePlayGames.PlayGamesPlatform.hostScores.Values.Single());
    }
}
