// Stand-in for the Google Play Games plug-in (PlayGamesPlatform, the Social platform it activates):
// a local player who signs in, with the scores and achievement progress reported kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }
			public string id { get { return "g01"; } }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = !hostSignInRefused;
				if (callback != null)
					callback(authenticated);
			}
		}

		public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

		/// <summary>Host-facing: the player refuses to sign in.</summary>
		public static bool hostSignInRefused;
		/// <summary>Host-facing: the best score reported per leaderboard id.</summary>
		public static readonly Dictionary<string, long> hostScores = new Dictionary<string, long>();
		/// <summary>Host-facing: the progress (0-100) reported per achievement id.</summary>
		public static readonly Dictionary<string, double> hostAchievements = new Dictionary<string, double>();
		/// <summary>Host-facing: the last platform screen opened ("achievements" or "leaderboard").</summary>
		public static string hostShownUI;

		private readonly LocalUser _localUser = new LocalUser();

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return _localUser; }
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (_localUser.authenticated)
			{
				long best;
				if (!hostScores.TryGetValue(board, out best) || score > best)
					hostScores[board] = score;
			}
			if (callback != null)
				callback(_localUser.authenticated);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (_localUser.authenticated)
			{
				double old;
				if (!hostAchievements.TryGetValue(achievementID, out old) || progress > old)
					hostAchievements[achievementID] = progress;
			}
			if (callback != null)
				callback(_localUser.authenticated);
		}

		public void ShowAchievementsUI()
		{
			hostShownUI = "achievements";
		}

		public void ShowLeaderboardUI()
		{
			hostShownUI = "leaderboard";
		}

		/// <summary>Host-facing: signs the player out and forgets what was reported.</summary>
		public static void HostReset()
		{
			Instance._localUser.authenticated = false;
			hostSignInRefused = false;
			hostScores.Clear();
			hostAchievements.Clear();
			hostShownUI = null;
		}
	}
}
