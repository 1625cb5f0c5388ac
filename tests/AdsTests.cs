/*
 * Checks rewarded videos and interstitials through the SDK's callbacks. A shown video yields
 * exactly one result, a reward or NoReward0, plus its close. A video that never opens is settled
 * by a timeout. Interstitials are paced across restarts by remote settings, a remove-ads purchase
 * and a delay request. ShowTrialAd brings each video test to a video on screen, and Restarts marks
 * which restarts brought an interstitial.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZALDATO;

public class AdsTests : GameTest
{
	/// <summary>
	/// Every callback appends to this string, so the order of reward and close is asserted as text.
	/// </summary>
	string results = "";

	// Launches, lets the SDK load a video and asks for one as the garage's trial does.
	GalriTraUtils ShowTrialAd()
	{
		Launch();
		GalriTraUtils sdk = GalriTraUtils.THIS;
		Assert.False(AdMediation.IsRewardedVideoAvailable());
		// Availability comes only from the SDK's load callback.
		sdk.OnVideoLoaded();
		Assert.True(AdMediation.IsRewardedVideoAvailable());
		AdMediation.ShowRewardedVideo((name, amount) => results += name + amount + " ", () => results += "closed ", "IAP_Store", "Trial");
		return sdk;
	}

	[Fact]
	public void RewardedVideoFromShowToReward()
	{
		GalriTraUtils sdk = ShowTrialAd();
		Assert.True(LogHas("[device] com.example.trand.myapplication.MyAdsController.showVideoReward(currentActivity, 19)"));
		sdk.OnVideoRewarded();
		sdk.OnVideoClosed();
		Assert.Equal("Trial1 closed ", results);
	}

	[Theory]
	[InlineData("rewarded closed rewarded", "Trial1 closed ")]
	[InlineData("closed closed", "NoReward0 closed ")]
	[InlineData("closed rewarded", "NoReward0 closed ")]
	public void EachRequestGetsOneResult(string events, string expected)
	{
		GalriTraUtils sdk = ShowTrialAd();
		// With "rewarded closed rewarded", only the first reward and close count. A close with no
		// reward before it gives NoReward0, and a reward arriving after the close is dropped.
		foreach (string e in events.Split(' '))
			if (e == "rewarded") sdk.OnVideoRewarded(); else sdk.OnVideoClosed();
		Assert.Equal(expected, results);
		Assert.True(LogHas("Ads--HandleVideoClose"));
	}

	// An ad that never opens is settled 8 s on as closed and unrewarded; one that opens (the game
	// pauses behind it) waits for its own result.
	[Theory]
	[InlineData(false, "closed NoReward0 ")]
	[InlineData(true, "Trial1 closed ")]
	public void AnAdThatNeverOpensTimesOut(bool opens, string expected)
	{
		GalriTraUtils sdk = ShowTrialAd();
		if (opens) { Engine.Pause(true); Engine.Pause(false); }
		// 250 frames pass the 8 s limit. An unopened ad then reports closed before NoReward0, the
		// reverse of the usual order, and the late SDK callbacks add nothing.
		Engine.Frames(250);
		sdk.OnVideoRewarded();
		sdk.OnVideoClosed();
		Assert.Equal(expected, results);
	}

	// Restarts the run n times: X where an interstitial showed.
	static string Restarts(int n, string rewardAfter = "")
	{
		string shown = "";
		for (int i = 0; i < n; i++)
		{
			// Interstitial show calls are counted in the log before the restart, so a higher count
			// afterwards marks this restart.
			int ads = Engine.Log.Count(l => l.EndsWith("showInterstitial(currentActivity)"));
			GameManager.instance.Restart();
			Engine.Frames(2);
			shown += Engine.Log.Count(l => l.EndsWith("showInterstitial(currentActivity)")) > ads ? "X" : ".";
			// With rewardAfter "..", the delay is asked for after the second restart. This moves
			// the next interstitial from the third restart to the fifth, as in "....X.".
			if (shown == rewardAfter) GameManager.DelayInterstitialAd();
		}
		return shown;
	}

	[Theory]
	[InlineData("", "..X..X")]
	[InlineData("reward", "....X.")]
	[InlineData("removeads", "......")]
	[InlineData("ads-interstitials=false", "......")]
	[InlineData("ads-maximum_games=2", "..X.X.")]
	[InlineData("ads-maximum_seconds_first_time=1", "X..X..")]
	public void InterstitialsArePacedBetweenRuns(string change, string expected)
	{
		Launch();
		// An interstitial has to be loaded before any can show.
		GalriTraUtils.THIS.HandleInterstitialLoaded();
		if (change == "removeads")
			StoreManager.TransactionUpdated("brakes.removeads", StoreManager.SKPaymentTransactionState.Purchased);
		if (change.Contains("="))
		{
			// The key and value are split at '=', and ForceUpdate applies them before the
			// restarts. For example, maximum_games=2 turns an ad every third restart into one
			// every second restart after the first.
			RemoteSettings.SetValue(change.Split('=')[0], change.Split('=')[1]);
			RemoteSettings.ForceUpdate();
		}
		Assert.Equal(expected, Restarts(6, change == "reward" ? ".." : ""));
	}
}
