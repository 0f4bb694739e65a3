/*
 * Each test builds a profile, turns the debug build on, adds a CheatsForCurrentProject object and
 * runs a frame. It then presses buttons by label, one frame per Click, and reads the player's
 * currencies, level, prefs and social state.
 */
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;
using static ScreenKit;

// The debug cheats window (CheatsForCurrentProject): its buttons are GUI.Button clicks queued by
// label, as a tap on them gives.
public class CheatsTests
{
    static void Click(params string[] labels)
    {
        foreach (string label in labels)
            EngineHost.QueueButton(label);
        EngineHost.RunFrame();
    }

    static void Cheats()
    {
        Profile();
        EngineHost.debugBuild = true;
        new GameObject("Cheats").AddComponent<CheatsForCurrentProject>();
        EngineHost.RunFrame();
    }

    [Fact]
    public void WindowOpensInDebugBuildsOnly()
    {
        Cheats();
        EngineHost.debugBuild = false;
        // In a non-debug build the window draws nothing, so the queued labels are not taken. They
        // fire on the next debug frame, which is why SC reaches 1500 after an empty Click.
        Click("Cheats", "Add 1000 SC");
        Assert.Equal(500, Env.user.scAmount);
        EngineHost.debugBuild = true;
        Click();
        Assert.Equal(1500, Env.user.scAmount);
        // X closes the window, so the later add does nothing.
        Click("X");
        Click("Add 1000 SC");
        Assert.Equal(1500, Env.user.scAmount);
    }

    [Fact]
    public void AddCheatsGrantCurrenciesXPAndALevel()
    {
        Cheats();
        Click("Cheats", "Add 100 HC", "Add 1000 XP");
        // 110 is the cheat's 100 on top of the starting 10. Another 2 + 3 + 5 come with the XP
        // cheat, which lifts the player to level 4.
        Assert.Equal(110 + 2 + 3 + 5, Env.user.hcAmount);
        Assert.Equal(4, Env.user.level);
        Click("Add 1 level");
        Assert.Equal(5, Env.user.level);
        // Level 5 needs 1500 XP in the bundled configs, and the level cheat leaves XP past that
        // mark.
        Assert.Equal(1510f, Env.user.currentXP);
    }

    [Fact]
    public void ResetCheatsZeroCurrenciesAndLevel()
    {
        Cheats();
        Click("Cheats", "Add 1000 XP");
        Click("Reset SC", "Reset HC", "Reset level");
        Assert.Equal(0, Env.user.scAmount);
        Assert.Equal(0, Env.user.hcAmount);
        Assert.Equal(1, Env.user.level);
        Assert.Equal(0f, Env.user.currentXP);
    }

    [Fact]
    public void ResetSaveWipesPrefsAndRestartsAtBoot()
    {
        Cheats();
        Click("Cheats", "Reset save");
        EngineHost.RunFrame();
        Assert.False(PlayerPrefs.HasKey("LocalUser_name"));
        Assert.Equal("boot", Application.loadedLevelName);
        Assert.NotNull(GameObject.Find("Cheats"));
    }

    [Fact]
    public void SocialCheatsSignInAndShowAchievementsAndConsoleTogglesClosingTheWindow()
    {
        Cheats();
        Click("Cheats", "Autificate In Social", "Show achievements");
        Assert.True(Social.localUser.authenticated);
        Assert.Equal("achievements", GooglePlayGames.PlayGamesPlatform.hostShownUI);
        bool visible = DebugConsole.instance.visible;
        Click("Toggle Console");
        Assert.NotEqual(visible, DebugConsole.instance.visible);
        Click("Add 1000 SC");
        Assert.Equal(500, Env.user.scAmount);
    }
}
