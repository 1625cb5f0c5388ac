/*
 * Checks how achievement progress is stored and sent to the social platform. Run stats become
 * fractions of a goal and are reported as percentages under a platform id. Only a rise is reported
 * again, a sign-in takes over the platform's values, and unknown ids or a reset leave nothing
 * stored.
 */
using UnityEngine;
using Xunit;

public class AchievementsTests : GameTest
{
	[Fact]
	public void RunStatsAreReportedAsPercentages()
	{
		Launch();
		GameData.travelledDistance = 750;
		GameData.coinsCollected = 250;
		// Session stats must be applied before achievements are derived from them. For example,
		// 750 m toward a 1000 m goal gives 0.75, which is reported as 75.
		GameData.ApplySessionStats();
		GameData.ApplyAchievements();

		var reported = SocialPlatformStandIn.achievements;
		Assert.Equal(75, reported["ach.best_1000"]);
		Assert.Equal(25, reported["ach.coins_1000"]);
		// runs_25 has no platform id: kept, never reported.
		Assert.Equal(5, reported.Count);
		// One run out of 25 is stored as 1/25 = 0.04, even though it is never sent.
		Assert.Equal(1f / 25, Achievements.GetProgress("runs_25"));
	}

	[Theory]
	[InlineData(4, 1f, 100.0)]
	[InlineData(9, 1f, 100.0)]
	[InlineData(3, 0.75f, null)]
	[InlineData(2, 0.5f, null)]
	public void OnlyARiseIsReportedAgain(int second, float stored, double? reported)
	{
		Achievements.SetProgress("best_1000", 3, 4);
		Achievements.ReportAll();
		Assert.Equal(75, SocialPlatformStandIn.achievements["ach.best_1000"]);
		// This clears what was reported, so the second ReportAll's output is seen on its own.
		SocialPlatformStandIn.Reset();

		// The second value is capped at 1: both 4/4 and 9/4 store 1 and report 100. Setting 3/4
		// again is no rise, and 2/4 stores 0.5, so neither of those is reported.
		Achievements.SetProgress("best_1000", second, 4);
		Achievements.ReportAll();
		Assert.Equal(stored, Achievements.GetProgress("best_1000"));
		double value;
		Assert.Equal(reported, SocialPlatformStandIn.achievements.TryGetValue("ach.best_1000", out value) ? value : (double?)null);
	}

	[Fact]
	public void SignInTakesThePlatformsProgress()
	{
		// These values are set on the platform before launch; ach.unknown matches no achievement.
		Social.ReportProgress("ach.best_5000", 50, null);
		Social.ReportProgress("ach.unknown", 30, null);
		Achievements.SetProgress("best_1000", true);
		SocialPlatformStandIn.allowSignIn = true;
		// With sign-in allowed, the launch adopts the platform's progress. best_5000 becomes 50%
		// as 0.5, and best_1000, complete locally but absent on the platform, drops to 0.
		Launch();

		Assert.True(GameCenter_GPGSManager.UserSignedIn);
		Assert.Equal(0.5f, Achievements.GetProgress("best_5000"));
		Assert.Equal(0f, Achievements.GetProgress("best_1000"));
		SocialPlatformStandIn.Reset();
		Achievements.ReportAll();
		// After the platform's values are adopted nothing counts as a rise, so nothing is
		// reported.
		Assert.Empty(SocialPlatformStandIn.achievements);
	}

	[Fact]
	public void UnknownIdsAndResetLeaveNothing()
	{
		// An id with no achievement is ignored and reads back as 0.
		Achievements.SetProgress("nope", 1, 1);
		Assert.Equal(0f, Achievements.GetProgress("nope"));
		Achievements.SetProgress("best_1000", true);
		// Reset clears the completed best_1000, so it is neither stored nor reported.
		Achievements.Reset();
		Achievements.ReportAll();
		Assert.Equal(0f, Achievements.GetProgress("best_1000"));
		Assert.Empty(SocialPlatformStandIn.achievements);
	}
}
