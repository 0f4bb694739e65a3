// Stand-in for the Google Play Games plug-in: the multiplayer types Delegates.cs names. Nothing
// reads them, so they hold nothing.
namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation { }

	public class TurnBasedMatch { }
}
