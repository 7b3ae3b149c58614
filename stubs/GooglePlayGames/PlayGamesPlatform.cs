// Stand-in for Google Play Games' PlayGamesPlatform and BasicApi.Achievement (plain replacement written from the game's callers): never signed in.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public class Achievement
	{
		public int CurrentSteps { get; set; }
		public bool IsUnlocked { get; set; }
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public bool IsAuthenticated()
		{
			return false;
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback?.Invoke(false);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			callback?.Invoke(false);
		}

		public Achievement GetAchievement(string achievementId)
		{
			return null;
		}

		public void SignOut() { }
	}
}
