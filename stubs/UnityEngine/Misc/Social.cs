using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	// The sign-in platform stand-in (Google Play Games / Game Center): never signed in unless a test
	// sets SocialPlatformStandIn.allowSignIn; reported progress and scores are kept and loaded back.
	public static class SocialPlatformStandIn
	{
		public static bool allowSignIn;
		internal static readonly Dictionary<string, double> progress = new Dictionary<string, double>();
		internal static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
		internal static readonly LocalUserStandIn user = new LocalUserStandIn();

		public static IReadOnlyDictionary<string, double> achievements { get { return progress; } }
		public static IReadOnlyDictionary<string, long> leaderboardScores { get { return scores; } }

		public static void Reset()
		{
			allowSignIn = false;
			user.authenticated = false;
			progress.Clear();
			scores.Clear();
		}
	}

	public static class Social
	{
		public static ILocalUser localUser { get { return SocialPlatformStandIn.user; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			SocialPlatformStandIn.progress[achievementID] = progress;
			if (callback != null) callback(true);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(SocialPlatformStandIn.progress.Select(p => (IAchievement)new AchievementStandIn { id = p.Key, percentCompleted = p.Value }).ToArray());
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			// Only the last score reported for each board is kept, even when it is lower; the Game
			// Center and Google Play leaderboards keep a player's best score.
			SocialPlatformStandIn.scores[board] = score;
			if (callback != null) callback(true);
		}

		public static IAchievement CreateAchievement() { return new AchievementStandIn(); }
		/// <summary>
		/// This only logs; Unity opens the platform's achievements screen here.
		/// </summary>
		public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI"); }
		public static void ShowLeaderboardUI() { Debug.Log("Social.ShowLeaderboardUI"); }
	}

	internal class LocalUserStandIn : ILocalUser
	{
		public bool authenticated { get; internal set; }
		public bool underage { get { return false; } }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public string userName { get { return authenticated ? "Player" : ""; } }
		public string id { get { return authenticated ? "1" : "0"; } }
		public bool isFriend { get { return false; } }
		public UserState state { get { return authenticated ? UserState.Online : UserState.Offline; } }
		public Texture2D image { get { return null; } }

		public void Authenticate(Action<bool> callback) { Authenticate((ok, error) => callback(ok)); }
		public void Authenticate(Action<bool, string> callback)
		{
			authenticated = SocialPlatformStandIn.allowSignIn;
			Debug.Log("Social.Authenticate: " + (authenticated ? "signed in" : "refused"));
			if (callback != null) callback(authenticated, authenticated ? null : "Sign-in refused");
		}
		public void LoadFriends(Action<bool> callback) { if (callback != null) callback(false); }
	}

	internal class AchievementStandIn : IAchievement
	{
		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
		public bool hidden { get { return false; } }
		public DateTime lastReportedDate { get { return DateTime.MinValue; } }
		public void ReportProgress(Action<bool> callback) { Social.ReportProgress(id, percentCompleted, callback); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }
	public enum TimeScope { Today, Week, AllTime }
	public enum UserScope { Global, FriendsOnly }

	public struct Range
	{
		public int from, count;
		public Range(int fromValue, int valueCount) { from = fromValue; count = valueCount; }
	}

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
		UserState state { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void Authenticate(Action<bool, string> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	// Game Center's extras: no Game Center here, the calls are logged.
	public class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value) { Debug.Log("GameCenterPlatform.ShowDefaultAchievementCompletionBanner(" + value + ")"); }
		public static void ShowLeaderboardUI(string leaderboardID, TimeScope timeScope) { Debug.Log("GameCenterPlatform.ShowLeaderboardUI(" + leaderboardID + ", " + timeScope + ")"); }
		public static void ResetAllAchievements(Action<bool> callback) { SocialPlatformStandIn.progress.Clear(); if (callback != null) callback(true); }
	}
}
