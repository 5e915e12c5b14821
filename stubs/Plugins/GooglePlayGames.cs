// Stand-in for the Google Play Games plug-in (namespace GooglePlayGames), written from the app's
// calls: Activate makes it the engine's social platform, as the plug-in does; no account exists
// here, so authentication answers "not signed in" on the next frame and achievement calls answer
// failure. See the README.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform s_instance;
		// The player on this device: never signed in.
		readonly LocalUser _localUser = new LocalUser();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_instance == null)
					s_instance = new PlayGamesPlatform();
				return s_instance;
			}
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			Debug.Log("PlayGamesPlatform: activated");
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return _localUser; }
		}

		public void SignOut()
		{
			Debug.Log("PlayGamesPlatform: signed out");
		}

		public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
		{
			_Fail("achievement " + achievementId + " not incremented", callback);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			_Fail("progress of " + achievementID + " not reported", callback);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			_Fail("score not reported", callback);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("PlayGamesPlatform: not signed in, no achievements screen");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("PlayGamesPlatform: not signed in, no leaderboard screen");
		}

		static void _Fail(string what, Action<bool> callback)
		{
			Debug.Log("PlayGamesPlatform: not signed in, " + what);
			if (callback != null)
				EngineLoop.Post(() => callback(false));
		}
	}
}
