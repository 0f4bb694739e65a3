/*
 * Each test gets a new GameServer on a reset engine. It drives the server's callback-style calls
 * through Call, which turns success into null and failure into the reported ErrorCode.
 */
using System;
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;

// Job "game server account": GameServer over the in-memory Parse server.
public class GameServerTests
{
	private readonly GameServer _server = new GameServer();

	public GameServerTests()
	{
		EngineHost.Reset();
		_server.Init();
	}

	// Runs one GameServer call and waits for its callback (they run from task continuations):
	// null on success, else the error code.
	private static GameServer.ErrorCode? Call(Action<Action, Action<GameServer.ErrorCode>> call)
	{
		var result = new TaskCompletionSource<GameServer.ErrorCode?>();
		// TrySetResult lets the first callback win, and a second one, if made, is ignored instead
		// of throwing.
		call(() => result.TrySetResult(null), error => result.TrySetResult(error));
		// Waits at most 5 seconds and fails with "no callback" if neither callback arrives.
		Assert.True(result.Task.Wait(5000), "no callback");
		return result.Task.Result;
	}

	[Fact]
	public void CreatePlayerThenLoginPlayerSucceed()
	{
		Assert.Null(Call((ok, err) => _server.CreatePlayer("Ace", "ace", "secret", ok, err)));
		Assert.Null(Call((ok, err) => _server.LoginPlayer("ace", "secret", ok, err)));
		Assert.Equal("Ace", ParseUser.CurrentUser["Nickname"]);
	}

	[Fact]
	public void TakenLoginAndWrongPasswordReportParseCodes()
	{
		Call((ok, err) => _server.CreatePlayer("Ace", "ace", "secret", ok, err));
		Assert.Equal(GameServer.ErrorCode.UsernameTaken, Call((ok, err) => _server.CreatePlayer("Bee", "ace", "other", ok, err)));
		// A wrong password is reported as ObjectNotFound, not as a separate code.
		Assert.Equal(GameServer.ErrorCode.ObjectNotFound, Call((ok, err) => _server.LoginPlayer("ace", "wrong", ok, err)));
	}

	[Fact]
	public void UpdateRPAddsToStoredRP()
	{
		Call((ok, err) => _server.CreatePlayer("Ace", "ace", "secret", ok, err));
		Assert.Null(Call((ok, err) => _server.UpdateRP(5, ok, err)));
		Assert.Null(Call((ok, err) => _server.UpdateRP(3, ok, err)));
		Call((ok, err) => _server.LoginPlayer("ace", "secret", ok, err));
		// 5 + 3 = 8. ToInt64 lets the comparison hold whatever numeric type the stored value comes
		// back as.
		Assert.Equal(8L, Convert.ToInt64(ParseUser.CurrentUser["RP"]));
	}

	[Fact]
	public void LoadUserDataWithoutUserReportsUserNotLogged()
	{
		Assert.Equal(GameServer.ErrorCode.UserNotLogged, Call((ok, err) => _server.LoadUserData(true, ok, err)));
	}
}
