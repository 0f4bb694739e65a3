/*
 * Game-wide enumerations: match result and its cause, leaderboard names, plane states, projectile
 * trace shapes, team names, tutorial steps, weapon classes and the two weapon slots, which have no
 * Rocket entry unlike WeaponClass.
 */
namespace ZenriRo.WarOfPlanes {
	public enum GameResultState {
		EarlyLeave,
		Win,
		Lose,
		Draw
	}

	public enum GameWinReason {
		None,
		Kills,
		Mission,
		Timeout,
		Disconnect
	}

	public enum LeaderboardName {
		BestVP
	}

	public enum PlaneState {
		Ready,
		Repairing,
		Upgrading,
		NoActions
	}

	public enum ProjectileTraceType {
		Ray,
		Sphere
	}

	public enum TeamNames {
		None,
		Team1,
		Team2
	}

	public enum TutorialStep {
		FirstTime,
		Upgrade,
		NewPlane,
		LevelUp,
		MatchMake,
		BattleEnd,
		BattleStart,
		Repair,
		UpgradeInProgress,
		MissionSelect,
		ClaimReaward,
		Achievements,
		EnterName,
		Last
	}

	public enum WeaponClass {
		Gun,
		Bomb,
		Rocket
	}

	public enum WeaponSlot {
		Gun,
		Bomb
	}
}
