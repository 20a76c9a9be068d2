// Stand-in for the engine's Social and its platform interfaces (UnityEngine,
// UnityEngine.SocialPlatforms): the engine's local platform, where nobody signs in; every request
// calls back with false. A plugin may put its own platform in Social.Active.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void ReportProgress(string achievementID, double progress, Action<bool> callback);

		void ReportScore(long score, string board, Action<bool> callback);

		void ShowAchievementsUI();

		void ShowLeaderboardUI();
	}

	/// <summary>The platform of a player with no social service.</summary>
	public class Local : ISocialPlatform
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				if (callback != null)
					callback(false);
			}
		}

		readonly ILocalUser _user = new LocalUser();

		public ILocalUser localUser { get { return _user; } }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowLeaderboardUI()
		{
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform _active = new Local();

		/// <summary>The platform in use (the local one unless a plugin set its own).</summary>
		public static ISocialPlatform Active {
			get { return _active; }
			set { _active = value ?? new Local(); }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }
	}
}
