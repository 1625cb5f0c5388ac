using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's leaderboards. The platform behind it is the engine's plain Social stand-in, which keeps
/// the scores reported to it and logs when its UI would show.
/// </summary>
public static class Leaderboards
{
	// The best score reported per leaderboard in this session.
	static readonly Dictionary<string, long> reported = new Dictionary<string, long>();

	public static void Show(string leaderboardId, GKLeaderboardTimeScope timeScope = GKLeaderboardTimeScope.AllTime)
	{
		if (!GameCenter_GPGSManager.UserSignedIn)
			return;
		Debug.Log("Leaderboards.Show " + leaderboardId + " " + timeScope);
		Social.ShowLeaderboardUI();
	}

	/// <summary>
	/// Reports a score when signed in; with onlyIfBest, a score no higher than one already reported
	/// to that board is not sent again.
	/// </summary>
	public static void ReportScore(string leaderboardId, long score, bool onlyIfBest)
	{
		if (!GameCenter_GPGSManager.UserSignedIn)
			return;
		long best;
		bool hasBest = reported.TryGetValue(leaderboardId, out best);
		if (onlyIfBest && hasBest && score <= best)
			return;
		if (!hasBest || score > best)
			reported[leaderboardId] = score;
		Social.ReportScore(score, leaderboardId, delegate(bool ok)
		{
			Debug.Log("Leaderboards.ReportScore " + leaderboardId + " " + score + (ok ? " sent" : " failed"));
		});
	}
}
