/*
 * These tests check LocalUserData's money rules on a fresh Profile and the bundled configs. They
 * cover paying in soft currency, converting crystals when SC is short, falling back to the bank
 * popup, speed-up prices and level-ups driven by XP. They also cover UserPlaneState's upgrade and
 * repair timers, whose ends are judged against the engine clock and checked for a clock that runs
 * backwards. Confirmation popups are answered through ScreenKit.Answer. PlayerPrefs are read to
 * show what each step saved.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;
using static ScreenKit;

// The rules the screens rest on: LocalUserData's spending and converting (C7), its level-up by XP,
// and UserPlaneState's timers (bundled configs: start 500 SC and 10 crystals, 100 SC a crystal,
// 1 crystal a minute; p_biplane's first upgrade up_bip_hp1 takes 60 s).
public class ProfileTests
{
    /// <summary>
    /// The property reads Env.user on every use, so each test sees the profile its own Profile()
    /// call created.
    /// </summary>
    static LocalUserData User { get { return Env.user; } }

    /// <summary>
    /// Moves the game clock by a whole interval in one frame, then restores the 0.05 s step so
    /// later frames stay short.
    /// </summary>
    static void Advance(float seconds)
    {
        EngineHost.frameTime = seconds;
        EngineHost.RunFrame();
        EngineHost.frameTime = 0.05f;
    }

    [Fact]
    public void SpendSCDebitsSoftCurrencyWhenItCovers()
    {
        Profile();
        bool paid = false;
        User.SpendSC(200, () => paid = true, () => Assert.Fail("failed"));
        Assert.True(paid);
        // 500 − 200 leaves 300, and that value is saved under "LocalUser_scAmount" at once. No
        // conversion popup appears.
        Assert.Equal(300, User.scAmount);
        Assert.Equal("300", PlayerPrefs.GetInt("LocalUser_scAmount").ToString());
        Assert.Empty(Open("HCConvertPopup"));
    }

    [Fact]
    public void SpendSCShortOffersCrystalsForTheShortfall()
    {
        Profile();
        bool paid = false;
        User.SpendSC(800, () => paid = true, () => Assert.Fail("failed"));
        // 300 SC short: round(300 / 100) + 1 crystals, shown on the OK button.
        Assert.Equal("4", Open("HCConvertPopup")[0].okButton.Text);
        Assert.Contains("Not enough coins. Buy", Text("HCConvertPopup"));
        // Accepting takes 4 of the 10 crystals, leaving 6, and all 500 SC, then calls the success
        // callback.
        Answer("HCConvertPopup");
        Assert.True(paid);
        Assert.Equal(0, User.scAmount);
        Assert.Equal(6, User.hcAmount);
    }

    [Fact]
    public void ConvertingCancelledOrShortOfCrystalsSpendsNothing()
    {
        Profile();
        int failed = 0;
        // The first conversion offer is cancelled.
        User.SpendSC(800, () => Assert.Fail("paid"), () => failed++);
        Answer("HCConvertPopup", ok: false);
        // 2000 SC is 1500 short, which needs round(15) + 1 = 16 crystals. OK therefore still
        // fails, and both failures are counted.
        User.SpendSC(2000, () => Assert.Fail("paid"), () => failed++);
        Answer("HCConvertPopup");
        Assert.Equal(2, failed);
        // 16 crystals needed, 10 held: the bank opens instead.
        Assert.Single(Open("BankPopup"));
        Assert.Equal(500, User.scAmount);
        Assert.Equal(10, User.hcAmount);
    }

    [Fact]
    public void SpendHCDebitsOrOpensTheBank()
    {
        Profile();
        int failed = 0;
        // A null success callback is accepted. 10 − 4 leaves 6 crystals.
        User.SpendHC(4, null, () => failed++);
        Assert.Equal(6, User.hcAmount);
        Assert.Empty(Open("BankPopup"));
        // 7 is more than the 6 held, so nothing is taken, the bank opens and only the failure
        // callback runs.
        User.SpendHC(7, () => Assert.Fail("paid"), () => failed++);
        Assert.Single(Open("BankPopup"));
        Assert.Equal(1, failed);
        Assert.Equal(6, User.hcAmount);
    }

    [Fact]
    public void SpeedUpPriceIsMinutesOverTheirLog10AtLeastOne()
    {
        Profile();
        // The expected prices fit minutes divided by the larger of 1 and log10(minutes), with a
        // floor of 1. For example, 10 s gives 1. 300 s is 5 minutes and gives 5, because log10(5)
        // is below 1. 6000 s is 100 minutes, divided by 2 to give 50. 60000 s is 1000 minutes,
        // divided by 3 to give 333.
        Assert.Equal(1, User.GetSpeedUpPrice(10));
        Assert.Equal(5, User.GetSpeedUpPrice(300));
        Assert.Equal(10, User.GetSpeedUpPrice(600));
        Assert.Equal(50, User.GetSpeedUpPrice(6000));
        Assert.Equal(333, User.GetSpeedUpPrice(60000));
    }

    [Fact]
    public void SpeedUpAsksWithTheTimeAndForceSpeedUpDoesNot()
    {
        Profile();
        bool done = false;
        // The prompt shows the 300 s as "5m 00s". OK pays 5 crystals, so 10 becomes 5.
        User.SpeedUp(300, () => done = true, null);
        Assert.Contains("5m 00s", Text("HCConvertPopup"));
        Answer("HCConvertPopup");
        Assert.True(done);
        Assert.Equal(5, User.hcAmount);
        // ForceSpeedUp shows no prompt: 240 s is 4 minutes and costs 4 crystals, so 5 becomes 1.
        User.ForceSpeedUp(240, null, null);
        Assert.Equal(1, User.hcAmount);
        // 600 s costs 10 with only 1 held, so the bank opens instead.
        User.ForceSpeedUp(600, () => Assert.Fail("paid"), null);
        Assert.Single(Open("BankPopup"));
    }

    [Fact]
    public void XPAboveAThresholdGrantsEveryLevelPassed()
    {
        Profile();
        // 100 XP stays below the first threshold.
        User.currentXP = 100;
        Assert.Equal(1, User.level);
        // 301 XP passes two thresholds at once. Both rewards are paid, 300 and 500 SC and 2 and 3
        // crystals, on top of the starting 500 and 10, and get_level_3 unlocks.
        User.currentXP = 301;
        Assert.Equal(3, User.level);
        Assert.Equal(500 + 300 + 500, User.scAmount);
        Assert.Equal(10 + 2 + 3, User.hcAmount);
        Assert.True(AchievementsController.instance.achievements["get_level_3"].isUnlocked);
    }

    [Fact]
    public void UpgradeRunsUntilTheClockPassesItsEnd()
    {
        Profile();
        User.selectedPlane = Env.configs.GetConfig<PlaneCfg>("p_biplane");
        UserPlaneState state = User.selectedPlaneState;
        Assert.Equal(PlaneState.Ready, state.GetPlaneState());

        // Starting the upgrade raises upgradeLevel at once, saves the state string and schedules
        // exactly one "upgrade ready" notification.
        state.StartUpgrade("up_bip_hp1", 60);
        Assert.Equal(PlaneState.Upgrading, state.GetPlaneState());
        Assert.Equal(1, User.selectedPlane.upgradeLevel);
        Assert.Equal("Upgrading", PlayerPrefs.GetString("p_biplane_state_currentState"));
        Assert.Equal("Your upgrade is ready", LocalNotificationsManager.hostScheduled.Single().message);

        Advance(30);
        Assert.Equal(PlaneState.Upgrading, state.GetPlaneState());
        User.selectedPlane = User.selectedPlane;  // read back from PlayerPrefs
        // The range allows for the clock's rounding after 30 of the 60 s have passed.
        Assert.InRange(User.selectedPlaneState.GetRemainSecondsForState(), 28, 31);
        // 30 + 31 = 61 s passes the 60 s end. The plane turns Ready, the id is applied, the
        // notification is gone and no cheating is counted.
        Advance(31);
        Assert.Equal(PlaneState.Ready, User.selectedPlaneState.GetPlaneState());
        Assert.Equal("up_bip_hp1", User.selectedPlaneState.appliedUpgradesIds);
        Assert.Empty(LocalNotificationsManager.hostScheduled);
        Assert.Equal(0, User.cheaterCounter);
    }

    [Fact]
    public void LastUpgradeLeavesNoActionsAndRepairEndsReady()
    {
        Profile();
        User.selectedPlane = Env.configs.GetConfig<PlaneCfg>("p_biplane");
        UserPlaneState state = User.selectedPlaneState;
        // Each of the five upgrades is started and finished at once. Their ids are joined with ';'
        // in order, and afterwards no upgrade is left.
        foreach (string id in "up_bip_hp1 up_bip_gun1 up_bip_fl1 up_bip_bomb1 up_bip_hp2".Split(' '))
        {
            state.StartUpgrade(id, 60);
            state.FinishCurrentUpgrade();
        }
        Assert.Equal("up_bip_hp1;up_bip_gun1;up_bip_fl1;up_bip_bomb1;up_bip_hp2", state.appliedUpgradesIds);
        Assert.Equal(PlaneState.NoActions, state.GetPlaneState());

        // After the repair ends, the plane goes back to NoActions rather than Ready, because no
        // upgrade remains.
        state.StartRepair();
        Assert.Equal(PlaneState.Repairing, state.GetPlaneState());
        Assert.InRange(state.GetRemainSecondsForState(), 59, 60);
        Advance(61);
        Assert.Equal(PlaneState.NoActions, state.GetPlaneState());
        Assert.Equal(3, AchievementsController.instance.achievements["upgrade_3_time"].currentVal);
    }

    [Fact]
    public void TimersStartedOrEndedOnABackwardClockCountAsCheating()
    {
        Profile();
        // A last-seen time of DateTime.MaxValue makes any real time look earlier. Starting the
        // repair counts once, and the query after it ends counts twice more.
        PlayerPrefs.SetString("LocalUser_lastTime", DateTime.MaxValue.Ticks.ToString());
        User.selectedPlane = Env.configs.GetConfig<PlaneCfg>("p_biplane");
        User.selectedPlaneState.StartRepair();
        Assert.Equal(1, User.cheaterCounter);
        Advance(61);
        User.selectedPlaneState.GetPlaneState();
        Assert.Equal(3, User.cheaterCounter);
        // A plane with nothing left to do runs no timer: querying it counts nothing.
        User.selectedPlaneState.SetNoActions();
        User.selectedPlaneState.GetPlaneState();
        Assert.Equal(3, User.cheaterCounter);
    }
}
