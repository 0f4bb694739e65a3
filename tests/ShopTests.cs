/*
 * Drives the hangar screen end to end through the ScreenKit helpers. Each test boots into the
 * shop, taps named controls and steps the engine host's frame loop, then reads labels, PlayerPrefs
 * keys, open popups and scheduled notifications. The three private helpers shorten common steps:
 * reading the action button's caption, moving the clock forward by a given number of seconds, and
 * starting the first upgrade in the list. Most expected strings follow from the profile Boot
 * starts with (level 1, 500 SC, 10 HC, the biplane owned), so changing the starting configs
 * changes most assertions here.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;
using static ScreenKit;

// The hangar (scene "Planes_Shop_UI", root "UI Root"): GUIShopModel over the profile, opened by
// Boot (bundled configs: p_biplane owned; p_stormer unlocks at level 3 for 3000 SC; p_bomber at 4).
public class ShopTests
{
    /// <summary>
    /// The central button's caption tells which action the shown plane offers, so tests read it as
    /// the plane's state: Upgrade, Buy, Locked, Finish now or Repair now.
    /// </summary>
    static string Action(GameObject shop)
    {
        return Find<dfButton>(shop, "PlaneActionButton").Text;
    }

    static void Advance(float seconds)
    {
        // One frame as long as the given seconds moves every timer forward in a single step.
        EngineHost.frameTime = seconds;
        EngineHost.RunFrame();
        // The frame length is put back to 0.05 seconds before a second frame; without this, every
        // later RunFrame in the same test would also be a long step.
        EngineHost.frameTime = 0.05f;
        EngineHost.RunFrame();
    }

    /// <summary>Opens the upgrades of the plane shown and applies the first one.</summary>
    static void Upgrade(GameObject shop)
    {
        Tap(shop, "PlaneActionButton");
        // Row 0 for the biplane is Armor I (150 SC, one minute), which the upgrade tests below
        // rely on.
        Find<UpgradeListElemntEvents>(shop, "UpgradeListElemnt0").upgradeApplyButton.DoClick();
        EngineHost.RunFrame();
    }

    [Fact]
    public void BootOpensTheShopOnANewProfile()
    {
        GameObject shop = Boot();

        // The start passes through the loading screen before the hangar, and no other scene is
        // loaded.
        Assert.Equal(new[] { "LoadingScreen", "Planes_Shop_UI" }, EngineHost.loadedLevels);
        Assert.Equal("1", Label(shop, "LevelValLabel"));
        Assert.Equal("500", Label(shop, "SCValLabel"));
        Assert.Equal("10", Label(shop, "HCValLabel"));
        Assert.Equal("Biplane", Label(shop, "PlaneNameLabel"));
        Assert.Equal("Upgrade", Action(shop));
        Assert.Equal("0/4", Label(shop, "PlaneActionPriceLabel"));
        // The hangar spawns a model whose name is built from the shown plane's id.
        Assert.NotNull(GameObject.Find("Plane_p_biplane"));
        Assert.False(Find<dfSprite>(shop, "AchievementsCountBadge").IsVisible);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void BrowsingShowsEachPlaneLockedByLevel()
    {
        GameObject shop = Boot();
        // The biplane is at the right end of the list, so the right arrow starts hidden. The left
        // arrow walks to higher-level planes, Stormer then Heavy Bomber, and hides on the last
        // one.
        Assert.False(Find<dfButton>(shop, "RightSelectButton").IsVisible);
        Tap(shop, "LeftSelectButton");
        Assert.Equal("Stormer", Label(shop, "PlaneNameLabel"));
        Assert.Equal("Locked", Action(shop));
        Assert.Equal("You need level 3", Label(shop, "PlaneStateLabel"));
        Assert.Equal("x2", Label(shop, "MultValLabel"));
        // Browsing stores the shown plane as the selection in PlayerPrefs even while that plane is
        // locked.
        Assert.Equal("p_stormer", PlayerPrefs.GetString("LocalUser_selectedPlaneIndex"));
        Tap(shop, "LeftSelectButton");
        Assert.Equal("Heavy Bomber", Label(shop, "PlaneNameLabel"));
        Assert.False(Find<dfButton>(shop, "LeftSelectButton").IsVisible);
        // Forty frames give the model swap time to finish: the biplane's model is then gone and
        // the bomber's exists.
        EngineHost.RunFrames(40);
        Assert.Null(GameObject.Find("Plane_p_biplane"));
        Assert.NotNull(GameObject.Find("Plane_p_bomber"));
    }

    [Fact]
    public void BuyingWithSCShortConvertsCrystals()
    {
        GameObject shop = Boot();
        // 301 XP is enough for level 3, so the Stormer can be bought, and 2900 SC leaves the
        // player 100 SC short of its 3000 price.
        Env.user.currentXP = 301;
        Env.user.scAmount = 2900;
        Tap(shop, "LeftSelectButton");
        Assert.Equal("Buy", Action(shop));
        Assert.Equal("3000", Label(shop, "PlaneActionPriceLabel"));
        Tap(shop, "PlaneActionButton");
        // The popup offers to cover the shortfall for 2 crystals; accepting it completes the
        // purchase.
        Assert.Equal("2", Open("HCConvertPopup")[0].okButton.Text);
        Answer("HCConvertPopup");
        Assert.True(Env.user.IsPlaneBelongToUser("p_stormer"));
        // The owned-planes pref is a comma-separated list, and a purchase appends the new id at
        // its end.
        Assert.EndsWith(", p_stormer", PlayerPrefs.GetString("LocalUser_usersPlanes"));
        Assert.Equal("0", Label(shop, "SCValLabel"));
        Assert.Equal("13", Label(shop, "HCValLabel"));
        // The purchase grants XP: 301 becomes 451.
        Assert.Equal(451f, Env.user.currentXP);
        Assert.Equal("Upgrade", Action(shop));
        Assert.True(AchievementsController.instance.achievements["buy_tier_2_plane"].isUnlocked);
        // An owned idle plane of the minimal tier goes through the consumables panel first.
        Tap(shop, "PlayButton");
        Assert.True(Find<dfPanel>(shop, "ConsumablesPanel").IsVisible);
        // A second Play press, with the consumables panel already shown, moves on to mode
        // selection.
        Tap(shop, "PlayButton");
        Shown("Game_Mode_Selection_UI");
    }

    [Fact]
    public void UpgradeIsChosenPaidAndStarted()
    {
        GameObject shop = Boot();
        // For an owned plane in the Upgrade state, the action button opens the upgrade list.
        Tap(shop, "PlaneActionButton");
        Assert.True(Find<dfPanel>(shop, "UpgradesPanel").IsVisible);
        UpgradeListElemntEvents[] rows = Enumerable.Range(0, 5).Select(i => Find<UpgradeListElemntEvents>(shop, "UpgradeListElemnt" + i)).ToArray();
        Assert.Equal("Armor I;Guns I;Engine I;Bombs I;Armor II", string.Join(";", rows.Select(r => r.upgradeNameLabel.Text)));
        Assert.Equal("1min", rows[0].upgradeTimeLabel.Text);
        Assert.Equal("150", rows[0].upgradePriceLabel.Text);
        // While the list is open, the health label shows Armor I's +10 bonus; once the upgrade is
        // applied, the label reads 110 (see the next test).
        Assert.Contains("+10", Label(shop, "HealthValLabel"));

        rows[0].upgradeApplyButton.DoClick();
        EngineHost.RunFrame();
        Assert.False(Find<dfPanel>(shop, "UpgradesPanel").IsVisible);
        // Paying 150 SC takes 500 down to 350, and starting the upgrade grants 10 XP.
        Assert.Equal("350", Label(shop, "SCValLabel"));
        Assert.Equal(10f, Env.user.currentXP);
        Assert.Equal("Finish now", Action(shop));
        Assert.Equal("Upgrading", Label(shop, "PlaneStateLabel"));
        Assert.Equal("1m 00s", Label(shop, "ActionTimeLabel"));
        // The plane's state is saved under a key prefixed with the plane id.
        Assert.Equal("Upgrading", PlayerPrefs.GetString("p_biplane_state_currentState"));
        // Starting a timed upgrade schedules exactly one local notification.
        Assert.Single(LocalNotificationsManager.hostScheduled);
    }

    [Fact]
    public void UpgradeFinishesWhenTheClockPassesIt()
    {
        GameObject shop = Boot();
        // The upgrade's XP levels up, and the upgrade keeps running.
        Env.user.currentXP = 95;
        // 95 XP plus the upgrade's 10 XP makes 105, and the level label reads 2 while the upgrade
        // is still running.
        Upgrade(shop);
        Assert.Equal("2", Label(shop, "LevelValLabel"));
        Assert.Equal("Finish now", Action(shop));
        // After 30 of the 60 seconds, 30s is left. The further 31 seconds pass the end, so the
        // upgrade completes.
        Advance(30);
        Assert.Equal("30s", Label(shop, "ActionTimeLabel"));
        Advance(31);
        Assert.Equal("Upgrade", Action(shop));
        // The finished upgrade's id is saved in the per-plane applied-upgrades pref, and health
        // reads 110.
        Assert.Equal("up_bip_hp1", PlayerPrefs.GetString("p_biplane_state_appliedUpgrades"));
        Assert.Equal("110", Label(shop, "HealthValLabel"));
        Assert.NotNull(GameObject.Find("Sparks_FX(Clone)"));
    }

    [Fact]
    public void UpgradeIsSpedUpWithCrystals()
    {
        GameObject shop = Boot();
        Upgrade(shop);
        // Finishing the one-minute upgrade at once costs 1 crystal. HC drops from 10 to 9, and the
        // scheduled notification is removed.
        Assert.Equal("1", Label(shop, "PlaneActionPriceLabel"));
        Tap(shop, "PlaneActionButton");
        Assert.Equal("9", Label(shop, "HCValLabel"));
        Assert.Equal("Upgrade", Action(shop));
        Assert.Equal("up_bip_hp1", Env.user.selectedPlaneState.appliedUpgradesIds);
        Assert.Empty(LocalNotificationsManager.hostScheduled);
    }

    [Fact]
    public void LevelUpRewardsThenTellsOfTheUnlockedPlaneAndAsksForARating()
    {
        GameObject shop = Boot();
        // 301 XP jumps from level 1 to level 3 in one step. The rewards raise SC from 500 to 1300
        // and HC from 10 to 15, and a single level-up popup shows the final level.
        Env.user.currentXP = 301;
        Assert.Equal("3", Text("LevelUpPopup"));
        Assert.Equal("3", Label(shop, "LevelValLabel"));
        Assert.Equal("1300", Label(shop, "SCValLabel"));
        Assert.Equal("15", Label(shop, "HCValLabel"));
        Answer("LevelUpPopup");
        // Closing the level-up popup brings the unlock notice, with one rating request open
        // alongside it.
        Assert.Equal("A new plane is unlocked!", Text("InfoPopup"));
        Assert.Single(Open("RateMePopup"));
        Answer("InfoPopup");
        // Closing the notice switches the shop to the newly unlocked plane.
        Assert.Equal("Stormer", Label(shop, "PlaneNameLabel"));
        Assert.Equal("Buy", Action(shop));
    }

    [Fact]
    public void BackClosesTheUpgradesThenAsksToQuit()
    {
        GameObject shop = Boot();
        Tap(shop, "PlaneActionButton");
        // The first Back only closes the open upgrade list, with no quit prompt.
        Tap(shop, "BackButton");
        Assert.False(Find<dfPanel>(shop, "UpgradesPanel").IsVisible);
        Assert.Empty(Open("YesNoPopup"));
        Tap(shop, "BackButton");
        Assert.Equal("Quit the game?", Text("YesNoPopup"));
        // Answering the quit prompt sets the host's quit flag.
        Answer("YesNoPopup");
        Assert.True(EngineHost.quitRequested);
    }

    [Fact]
    public void TutorialPromptShowsOncePerStep()
    {
        GameObject shop = Boot();
        Assert.Equal("Welcome to the hangar!", Text("TutorialPopup"));
        Answer("TutorialPopup");
        // Browsing away and back does not show the welcome step again; opening the upgrades shows
        // the next step's prompt.
        Tap(shop, "LeftSelectButton");
        Tap(shop, "RightSelectButton");
        Assert.Empty(Open("TutorialPopup"));
        Tap(shop, "PlaneActionButton");
        Assert.Equal("Pick an upgrade and apply it", Text("TutorialPopup"));
    }

    [Fact]
    public void PlayerEntersANameBeforeTheFirstMatchSearch()
    {
        Tap(Boot(), "PlayButton");
        GameObject missions = Shown("Game_Mode_Selection_UI");
        Tap(missions, "FindMatchButton");
        Assert.Equal("Enter your name", Text("EnterTextPopup"));
        // Answering with an empty input leaves the name prompt open, so only a typed name gets
        // through.
        Answer("EnterTextPopup");
        Assert.Single(Open("EnterTextPopup"));
        Open("EnterTextPopup")[0].textInput.Text = "Ace";
        Answer("EnterTextPopup");
        Assert.Equal("Ace", PlayerPrefs.GetString("LocalUser_name"));
        // Matchmaking loads within 20 frames once the name is saved. StopGame then ends the
        // started game so no session is left running.
        Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TeamMatchmakingGUI", 20));
        EngineHost.RunFrame();
        Env.game.StopGame();
    }

    [Fact]
    public void PlaneShotDownInBattleIsUnderRepairBackInTheShop()
    {
        Tap(Boot(), "PlayButton");
        // Setting the name beforehand skips the name prompt the previous test goes through.
        Env.user.name = "Ace";
        Tap(Shown("Game_Mode_Selection_UI"), "FindMatchButton");
        Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TeamMatchmakingGUI", 20));
        EngineHost.RunFrame();
        // As the battle leaves the results when the player's plane is shot down.
        Env.game.activeGameMode.gameResults.userResult.planeDestroyed = true;
        // Stopping the game with planeDestroyed set starts a one-minute repair, schedules one
        // notification and clears the flag.
        Env.game.StopGame();
        Env.gui.shop.Show();
        GameObject shop = Shown("Planes_Shop_UI");
        Assert.Equal("Repair now", Action(shop));
        Assert.Equal("Repairing", Label(shop, "PlaneStateLabel"));
        Assert.Equal("1m 00s", Label(shop, "ActionTimeLabel"));
        Assert.Equal("Your plane is repaired", LocalNotificationsManager.hostScheduled.Single().message);
        Assert.False(Env.game.activeGameMode.gameResults.userResult.planeDestroyed);
    }
}
