/*
 * Each test starts from a reset engine with the bundled configs, a player named Ace on the start
 * plane, and the prefabs and popups a match needs. It then plays from the shop's Play through
 * matchmaking to a bombing map. BuildScene fills each scene as it loads and keeps the mission,
 * lobby and results roots in fields that tests wait for with RunUntil. FindMatch reaches the
 * lobby, and PlayToMap reaches a map with every plane spawned and the bots halted. Tests then end
 * the match by kills, targets, time, leaving or lost network, or add remote players to the room.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;

/// <summary>
/// Jobs of a match (issue 8) on the Photon stand-in: the network prefabs, popups and each
/// scene's objects are built here as the assets hold them, the scenes when the engine loads them.
/// </summary>
public class MatchTests : IDisposable
{
    /// <summary>
    /// These are marker prefabs, and the constructor gives each one a dfLabel.
    /// </summary>
    static readonly string[] Pointers = { "FriendlyMarker", "EnemyMarker", "FriendlyNameMarker", "EnemyNameMarker", "FriendlyGroundMarker", "EnemyGroundMarker" };

    /// <summary>
    /// BuildScene sets these when their scenes load. They stay null until then, which the helpers
    /// and the result tests wait on.
    /// </summary>
    GameObject _missions, _lobby, _results;

    public MatchTests()
    {
        // Ends any match a previous test left behind before the engine is reset.
        Dispose();
        EngineHost.Reset();
        // Gives each test a new temporary folder for the engine's persistent data.
        EngineHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "match-" + Guid.NewGuid());
        Env.configs.Load(null);
        Env.user.LoadFromPreferences();
        Env.user.name = "Ace";
        // As the shop leaves it when the player picks a plane.
        Env.user.selectedPlane = Env.configs.GetConfig<PlaneCfg>("id", Env.configs.globals.startPlaneID);
        Prefab("System/Channels/[system]MatchChannel", typeof(MatchSystemChannel));
        Prefab("System/Chat/[system]QuickChat", typeof(QuickChat));
        Prefab("System/Planes/planeRoot", typeof(PlaneRoot));
        ScreenKit.Popups();
        foreach (string name in "VictoryPopup DefeatPopup DrawPopup FirstBattlePopup".Split(' '))
            ScreenKit.Popup(name);
        foreach (string name in Pointers)
        {
            Asset("Pointers/" + name).AddComponent<dfLabel>();
        }
        // From here on, each loaded level gets its objects from BuildScene.
        EngineHost.onLevelLoaded = BuildScene;
    }

    /// <summary>
    /// Ends the match; its planes go with a level load, while the network they unhook from still
    /// stands (an engine reset would make them raise a new one that it then forgets).
    /// </summary>
    public void Dispose()
    {
        Env.game.ClearGameMode();
        Env.game.ResetStartParams();
        // Two frames let the level change complete before the next test resets.
        Application.LoadLevel("Empty");
        EngineHost.RunFrames(2);
    }

    /// <summary>A prefab: registered before its components are added, so none of them wakes.</summary>
    static GameObject Asset(string path)
    {
        // The object is named after the last path segment, so "System/Planes/planeRoot" gives
        // planeRoot.
        GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        EngineHost.RegisterResource(path, go);
        return go;
    }

    static void Prefab(string path, Type component)
    {
        GameObject go = Asset(path);
        // PhotonView goes on before the prefab's own component.
        go.AddComponent<PhotonView>();
        go.AddComponent(component);
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    void BuildScene(string level)
    {
        if (level == "Game_Mode_Selection_UI")
            _missions = ScreenBuilder.Build(Env.gui.missionSelect);
        else if (level == "TeamMatchmakingGUI")
            _lobby = ScreenBuilder.Build(Env.gui.matchmaking);
        else if (level == "BattleStatisticsUI")
            _results = ScreenBuilder.Build(Env.gui.postMatch);
        else if (level == "HUD_Bombing")
        {
            GameObject hud = ScreenBuilder.Build(new HUDModel());
            // The chat's Hi button carries "Hi!", which the kill test expects to find in the chat
            // label as Ace's line.
            ScreenBuilder.Find<dfButton>(hud, "CO_General_Hi_Button").Text = "Hi!";
            ScreenBuilder.Find<dfButton>(hud, "CO_General_Hi_Button").gameObject.AddComponent<ButtonTextCache>();
            hud.AddComponent<HUDOnLoadActions>();
        }
        else if (level.StartsWith("Map"))
        {
            BombingSetup setup = new GameObject("BombingSetup").AddComponent<BombingSetup>();
            // Each base gets four Destructible children named by appending the index, Base10 to
            // Base13 for Base1, each with 100 health.
            setup.teamOneObjects = new BombingSetup.TeamObjects() { protectionObjects = Targets(setup, "Base1") };
            setup.teamTwoObjects = new BombingSetup.TeamObjects() { protectionObjects = Targets(setup, "Base2") };
        }
    }

    static Destructible[] Targets(BombingSetup setup, string name)
    {
        return Enumerable.Range(0, 4).Select(i =>
        {
            GameObject target = Child(setup.gameObject, name + i);
            target.AddComponent<PhotonView>();
            Destructible d = target.AddComponent<Destructible>();
            d.healthValue = 100;
            return d;
        }).ToArray();
    }

    static GameModeBombing mode
    {
        // A plain cast that gives null while no mode is active, which the RunUntil conditions
        // check for.
        get { return (GameModeBombing)Env.game.activeGameMode; }
    }

    static string Text(GameObject root, string path)
    {
        return root.transform.Find(path).GetComponent<dfLabel>().Text;
    }

    static void Click(GameObject root, string name)
    {
        // DoClick must return true, so an unhandled click fails the test at once.
        Assert.True(ScreenBuilder.Find<dfControl>(root, name).DoClick());
    }

    /// <summary>The shop's Play opens the mission screen; its Find Match, the lobby, with the local
    /// player registered.</summary>
    void FindMatch()
    {
        Env.game.StartGame();
        // Waits for BuildScene to record the mission screen, then runs one more frame before its
        // button is clicked.
        Assert.True(EngineHost.RunUntil(() => _missions != null, 10));
        EngineHost.RunFrame();
        Click(_missions, "FindMatchButton");
        // The wait ends once the bombing mode exists and has registered the local player.
        Assert.True(EngineHost.RunUntil(() => mode != null && mode.userPlayer != null, 40));
    }

    /// <summary>Bots fill the room, the map loads and every plane is spawned.</summary>
    void PlayToMap()
    {
        FindMatch();
        Assert.True(EngineHost.RunUntil(() => mode.state == GameModeState.Gameplay, 400));
        Assert.True(EngineHost.RunUntil(() => mode.players.All(p => p.warPlane != null), 40));
        // Bots are disabled so they take no further actions while the test decides the outcome.
        foreach (BotController bot in UnityEngine.Object.FindObjectsOfType(typeof(BotController)))
            bot.enabled = false;
        // Lets the HUD scene, loaded additively, start.
        EngineHost.RunFrames(2);
    }

    [Fact]
    public void FindMatch_FillsTeamsWithBotsAndLoadsTheMap()
    {
        FindMatch();
        Assert.Equal(GameModeState.Matchmaking, mode.state);
        Assert.Equal("Ace", Text(_lobby, "PlayerInfoPanelLeft/PlayerNameLabel"));

        Assert.True(EngineHost.RunUntil(() => mode.state == GameModeState.Gameplay, 400));
        // There are six players in two teams of three. Five are bots, so the user is the only
        // human.
        Assert.Equal(6, mode.playersCount);
        Assert.Equal(3, mode.GetTeam(TeamNames.Team1).playersCount);
        Assert.Equal(3, mode.GetTeam(TeamNames.Team2).playersCount);
        Assert.Equal(5, mode.players.Count(p => p.isBot));
        Assert.True(mode.GetEnemyTeam(mode.userPlayer.team.teamName).isEnemy);
        // The HUD is the last level loaded, and the mode's map is the one before it.
        Assert.True(EngineHost.RunUntil(() => EngineHost.loadedLevels.Last() == "HUD_Bombing", 5));
        Assert.Equal(mode.sceneName, EngineHost.loadedLevels[EngineHost.loadedLevels.Count - 2]);
        Assert.Empty(EngineHost.exceptions);
    }

    [Fact]
    public void EnemyPlanesDestroyed_WinByKills()
    {
        PlayToMap();
        IPlayer user = mode.userPlayer;
        GameObject hud = GameObject.Find("UI Root");
        Click(hud, "ChatButton");
        Click(hud, "CO_General_Hi_Button");
        // The name comes wrapped in colour markup, ahead of the quick-chat text.
        Assert.Contains("[Ace]:[/color] Hi!", Text(hud, "ChatLabel"));

        // Iterates a copy, so any changes Destruct makes to the players cannot break the loop.
        foreach (IPlayer enemy in mode.players.Where(p => p.team.isEnemy).ToList())
            enemy.warPlane.destructible.Destruct(user.id);
        EngineHost.RunFrame();

        Assert.Equal(GameModeState.GameOver, mode.state);
        Assert.Equal(GameResultState.Win, mode.gameResults.gameState);
        Assert.Equal(GameWinReason.Kills, mode.gameResults.winReason);
        // Three kills, one per enemy plane.
        Assert.Equal(3, mode.gameResults.userResult.kills);
        Assert.NotNull(GameObject.Find("VictoryPopup(Clone)"));
    }

    [Fact]
    public void EnemyTargetsDestroyed_WinByMission_ThenResultsAndRewards()
    {
        PlayToMap();
        IPlayer user = mode.userPlayer;
        var targets = BombingSetup.instance.GetTeamSetupedDestructibles(mode.GetEnemyTeam(user.team.teamName).teamName);
        Assert.Equal(3, targets.Count);
        // A target lost to no weapon is credited to nobody.
        targets[0].Destruct(-1);
        targets[1].Destruct(user.id);
        targets[2].Destruct(user.id);
        EngineHost.RunFrame();
        GameResult result = mode.gameResults;
        Assert.Equal(GameResultState.Win, result.gameState);
        Assert.Equal(GameWinReason.Mission, result.winReason);
        // There are two good actions, since the first target is credited to nobody.
        Assert.Equal(2, result.userResult.gameGoodActions);
        string plane = Env.user.selectedPlane.id;
        // The battle end report: destroyed enemy targets and own ones under their own events.
        Assert.Equal(new[] { 2f }, GA.API.Design.events.Where(e => e.Key == "Battle:Result:EnemyGround:" + plane).Select(e => e.Value));
        Assert.Equal(new[] { 0f }, GA.API.Design.events.Where(e => e.Key == "Battle:Result:FriendlyGround:" + plane).Select(e => e.Value));

        float xp = Env.user.currentXP;
        float vp = Env.user.victoryPointsAmount; int wins = Env.user.winCounts;
        Click(GameObject.Find("VictoryPopup(Clone)"), "OkButton");
        Assert.True(EngineHost.RunUntil(() => _results != null, 20));
        EngineHost.RunFrame();

        Assert.Equal(GameModeState.Finished, mode.state);
        Assert.Equal("+" + result.rewardXP, Text(_results, "PrizesXPValLabel"));
        Assert.Equal("Ace", Text(_results, "PanelFriendsInfo/Player_stats_panel/NameLabel"));
        // XP grows by the match reward plus the first-battle bonus from the globals, VP grows by
        // the match reward, and wins grow by one.
        Assert.Equal(xp + result.rewardXP + Env.configs.globals.xpForFirstBattle, Env.user.currentXP);
        Assert.Equal(vp + result.rewardVP, Env.user.victoryPointsAmount);
        Assert.Equal(wins + 1, Env.user.winCounts);
        Assert.NotNull(GameObject.Find("FirstBattlePopup(Clone)"));
        // This win also used up the first win of the day.
        Assert.False(Env.user.IsFirstWinOfADay());

        // Nothing is recorded on this machine: the share panel hides, the buttons hand on all the same.
        Assert.False(ScreenBuilder.Find<dfPanel>(_results, "SharingPanel").IsVisible);
        Everyplay.hostViewsShown.Clear();
        Click(_results, "ReplayTextureSprite");
        Click(_results, "ShareButton");
        // Both buttons open their views in click order, even though the share panel is hidden.
        Assert.Equal(new[] { "replay", "sharing" }, Everyplay.hostViewsShown);
        Click(_results, "OkButton");
        Assert.True(EngineHost.RunUntil(() => EngineHost.loadedLevels.Last() == "Planes_Shop_UI", 10));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TimeRunsOut_DrawWhenPowersAreEqual_LossWhenBehind(bool behind)
    {
        PlayToMap();
        // Losing one of its own targets puts the user's team behind when time runs out.
        if (behind)
            BombingSetup.instance.GetTeamSetupedDestructibles(mode.userPlayer.team.teamName)[0].Destruct(-1);
        // One-second frames let the match timer run out within the limit of 400.
        EngineHost.frameTime = 1f;
        Assert.True(EngineHost.RunUntil(() => mode.state == GameModeState.GameOver, 400));
        Assert.Equal(behind ? GameResultState.Lose : GameResultState.Draw, mode.gameResults.gameState);
        Assert.Equal(GameWinReason.Timeout, mode.gameResults.winReason);
        Assert.Equal("0 : 00", Text(GameObject.Find("UI Root"), "ScorePanel/Label"));
        if (behind)
            Assert.Equal("time_out", ScreenBuilder.Find<dfLabel>(GameObject.Find("UI Root"), "InfoLabel").Text);
    }

    [Fact]
    public void LeavingTheLobby_StopsTheModeAndShowsTheShop()
    {
        FindMatch();
        Click(_lobby, "BackButton");
        Assert.True(EngineHost.RunUntil(() => EngineHost.loadedLevels.Last() == "Planes_Shop_UI", 10));
        Assert.Equal(GameModeState.Finished, mode.state);
        // Leaving the lobby also removes the match channel.
        Assert.Null(MatchSystemChannel.instance);
    }

    [Fact]
    public void LeavingMidMatch_ResultsWithoutRewards()
    {
        PlayToMap();
        float xp = Env.user.currentXP;
        Click(GameObject.Find("UI Root"), "LeaveButton");
        Assert.True(EngineHost.RunUntil(() => _results != null, 20));
        EngineHost.RunFrame();
        Assert.Equal(GameModeState.Finished, mode.state);
        Assert.Equal(GameResultState.EarlyLeave, mode.gameResults.gameState);
        // No XP is offered for an early leave, shown as " 0" with a leading space, and the
        // player's XP is unchanged.
        Assert.Equal(" 0", Text(_results, "PrizesXPValLabel"));
        Assert.Equal(xp, Env.user.currentXP);
    }

    [Fact]
    public void NetworkLostInTheLobby_BackToTheShop()
    {
        FindMatch();
        // Dropping the connection while in the lobby is enough to finish the mode and return to
        // the shop.
        PhotonNetwork.Disconnect();
        Assert.True(EngineHost.RunUntil(() => EngineHost.loadedLevels.Last() == "Planes_Shop_UI", 10));
        Assert.Equal(GameModeState.Finished, mode.state);
    }

    [Fact]
    public void StoppedWhileItsLobbyLoads_AModeTakesNoPartInTheNextMatch()
    {
        // Default start params reach matchmaking, and the mode is stopped while its lobby is still
        // loading.
        Env.game.StartGame(new GameplayLauncher.StartParams());
        Assert.True(EngineHost.RunUntil(() => mode.state == GameModeState.Matchmaking, 5));
        Env.game.StopGame();
        EngineHost.RunFrames(5);
        Env.game.ResetStartParams();
        FindMatch();
        EngineHost.RunFrame();
        // Only the user is counted, so nothing from the stopped mode joins the new match.
        Assert.Equal(1, mode.playersCount);
    }

    [Fact]
    public void RemotePlayer_RegistersThenLeaves_ItsSlotIsFreed()
    {
        FindMatch();
        PhotonPlayer remote = PhotonHost.AddRemotePlayer("Bob");
        // The registration RPC goes to the master client with the remote player's id, name and
        // plane.
        MatchSystemChannel.instance.GetComponent<PhotonView>().RPC("RegisterPlayerRequestRPC", PhotonTargets.MasterClient, remote.ID, "Bob", "p_biplane", "");
        IPlayer bob = mode.players.Single(p => p.ownerId == remote.ID);
        Assert.False(bob.isBot);
        Assert.Equal("Bob", bob.name);

        PhotonHost.RemoveRemotePlayer(remote);
        // Two frames let the departure be handled before the slot is checked.
        EngineHost.RunFrames(2);
        Assert.Null(mode.GetPlayer(bob.id));
        Assert.Equal(1, mode.playersCount);
    }

    [Fact]
    public void FullRoom_KicksTheNextPlayer()
    {
        FindMatch();
        // Waits for bots to fill the room to six before the late player asks to register.
        Assert.True(EngineHost.RunUntil(() => mode.playersCount == 6, 400));
        PhotonPlayer remote = PhotonHost.AddRemotePlayer("Late");
        MatchSystemChannel.instance.GetComponent<PhotonView>().RPC("RegisterPlayerRequestRPC", PhotonTargets.MasterClient, remote.ID, "Late", "p_biplane", "");
        Assert.Equal(6, mode.playersCount);
        // The late player is refused and also dropped from the room's player list.
        Assert.DoesNotContain(remote, PhotonNetwork.playerList);
    }
}
