// Google Play Games plug-in: the delegates the project held, as it held them.
namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// One delegate serves both directions, selected by the encrypt flag.
	/// </summary>
	public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);

	public delegate void InvitationReceivedDelegate(GooglePlayGames.BasicApi.Multiplayer.Invitation invitation, bool shouldAutoAccept);
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}
