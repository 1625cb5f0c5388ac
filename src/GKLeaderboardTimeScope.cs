/// <summary>
/// Three time ranges a leaderboard query can cover: today, week, all time.
/// </summary>
public enum GKLeaderboardTimeScope
{
	Today,
	Week,
	AllTime
}
