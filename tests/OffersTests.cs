/*
 * Tests the offers at game over: which offer the popup shows given stats, save and season, how the
 * buy and ad buttons lock the screen while the store or an ad answers, and which stats a purchase
 * records. GameOver applies a setup string to MissionsSystem.Stats and GameData, starts a run,
 * sets its distance and goes to the GameOver screen. Locked reads the game-over CanvasGroup's
 * interactable flag as U or L, and tests join these letters into one string to compare in a single
 * assert. Ad events are raised by hand through GalriTraUtils.THIS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZALDATO;

public class OffersTests : GameTest
{
	const string Dialog = "HUD/GameOver/PopupOfferDialog/Dialog/";
	static string Locked { get { return Engine.Find("HUD/GameOver").GetComponent<CanvasGroup>().interactable ? "U" : "L"; } }

	// A run of that distance ends on a save set up by: F (all four free offers taken), key=n (a stat),
	// armor (one armor), paid (ads removed), best=n (an earlier run), xmas (Christmas on).
	static void GameOver(float distance, string setup = "")
	{
		// Tokens are applied in order; "F", "armor" and "paid" are matched whole before key=value,
		// and a token such as "xmas" matches no branch here and is only read after the intro.
		foreach (string s in setup.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] kv = s.Split('=');
			if (s == "F") foreach (string p in new[] { "armor", "shield", "lmg", "missiles" }) MissionsSystem.Stats["offer_" + p + "_free"] = 1;
			else if (s == "armor") GameData.AddMilestoneReward(MapMilestone.Type.Armor, 1);
			else if (s == "paid") StoreManager.TransactionUpdated("brakes.removeads", StoreManager.SKPaymentTransactionState.Purchased);
			else if (kv[0] == "best") { GameData.travelledDistance = float.Parse(kv[1]); GameData.ApplySessionStats(); }
			else if (kv.Length == 2) MissionsSystem.Stats[kv[0]] = long.Parse(kv[1]);
		}
		GameManager.instance.StartGameIntro();
		// Contains scans the whole setup string, so the season is on only when "xmas" appears in
		// it.
		SeasonsBase.Get("Christmas").active = setup.Contains("xmas");
		// The distance is set after the intro and before the screen change, so the game over sees
		// it.
		GameData.travelledDistance = distance;
		HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
		Engine.Frames(30);
	}

	[Fact]
	public void FreeArmorOfferPlaysAnAdAndArmsTheNextRun()
	{
		Launch();
		GameOver(500);
		Assert.Equal("Armor", TextAt(Dialog + "Title"));
		// The video must be loaded before the tap; the screen stays locked while the ad plays and
		// unlocks on the reward.
		GalriTraUtils.THIS.OnVideoLoaded();
		Engine.Tap(Dialog + "Buttons/Button");
		Assert.Equal("L", Locked);
		GalriTraUtils.THIS.OnVideoRewarded();
		Assert.Equal("U", Locked);
		Assert.Equal("Armor ready for your next run!", TextAt("HUD/GameOver/TransactionStatus/Text"));
		Assert.Equal(1, MissionsSystem.Stats["offer_armor_free"]);
		// After a restart, the next run starts with Armor active at 20.
		GameManager.instance.Restart(false);
		Engine.Frames(3);
		GameManager.instance.StartGameIntro();
		Assert.Equal(20, GameManager.instance.playerVehicle.abilityManager.active[Vehicle.Ability.Armor]);
	}

	// The offers shown (closed each time) over successive game overs; "-" when none is.
	[Theory]
	[InlineData("", 500, 1, "boostwithlives.free")]
	[InlineData("xmas", 500, 1, "christmaspack")]
	[InlineData("F", 500, 1, "boostwithlives.sml")]
	[InlineData("F armor", 500, 1, "shield.sml")]
	[InlineData("F offer_armor_small=1", 1500, 1, "boostwithlives.lrg")]
	[InlineData("F offer_armor_small=1", 1000, 1, "removeads")]
	[InlineData("F offer_megapack_small=1", 1500, 1, "powerups.pack.lrg")]
	[InlineData("F offer_faily_mile_club=1", 1500, 1, "doublemiles")]
	[InlineData("F offer_faily_mile_club=1 best=5000", 1500, 1, "removeads")]
	[InlineData("F best=800", 1500, 1, "failymilesclub.1")]
	[InlineData("F best=2500", 1500, 1, "failymilesclub.2")]
	[InlineData("F best=700", 1500, 1, "removeads")]
	[InlineData("F paid", 1500, 1, "-")]
	[InlineData("F", 1500, 2, "removeads -")]
	[InlineData("offer_armor_free=1 offer_lmg_free=1", 500, 5, "boostwithlives.sml shield.free lmgs.sml missiles.free powerups.pack.sml")]
	public void EligibleOffersTakeTurns(string setup, float distance, int runs, string expected)
	{
		Launch();
		string shown = "";
		for (int i = 0; i < runs; i++)
		{
			// Later runs restart and pass on only "xmas", so stats from the first setup are not
			// applied twice.
			if (i > 0) { GameManager.instance.Restart(false); Engine.Frames(3); }
			GameOver(distance, i == 0 ? setup : setup.Contains("xmas") ? "xmas" : "");
			string tag = "-";
			if (Engine.Find("HUD/GameOver/PopupOfferDialog").activeSelf)
			{
				Engine.Tap(Dialog + "Close");
				// The third word of the dismissal line, with its four-character key prefix
				// removed, is the offer's tag, e.g. tag=removeads gives removeads.
				string line = Engine.Log.FindLast(l => l.Contains("PopupOfferDismissed"));
				Assert.Contains("button=closed closed=True seconds=0", line);
				tag = line.Split(' ')[2].Substring(4);
			}
			shown += (i > 0 ? " " : "") + tag;
		}
		Assert.Equal(expected, shown);
	}

	// Interaction after the buy tap, the store's answer, 1 s and 2 s after it, and 9.5 s and 10.2 s after the tap (L locked, U not).
	[Theory]
	[InlineData("F", 500, "", "LLLLLU")]
	[InlineData("F", 500, "fb.armor.1 Purchasing", "LLLLLU")]
	[InlineData("F", 500, "fb.armor.1 Failed", "LUUUUU")]
	[InlineData("F", 1500, "brakes.removeads Purchased", "LUUUUU")]
	[InlineData("F best=800", 1500, "fb.distance.1 Purchased", "LLLUUU")]
	public void BuyLocksUntilTheStoresFinalStateOrTenSeconds(string setup, float distance, string answer, string expected)
	{
		Launch();
		GameOver(distance, setup);
		Engine.Tap(Dialog + "Buttons/Button");
		// The lock is sampled five frames after the tap, before any answer.
		Engine.Frames(5);
		string locks = Locked;
		if (answer != "")
			StoreManager.TransactionUpdated(answer.Split(' ')[0], Enum.Parse<StoreManager.SKPaymentTransactionState>(answer.Split(' ')[1]));
		locks += Locked;
		// At 30 frames a second, 5 + 30 + 30 + 220 = 285 frames is 9.5 s after the tap and 20 more
		// give about 10.2 s; with no answer or only Purchasing the lock ends at ten seconds, while
		// Failed or a remove-ads purchase unlock at once and a distance purchase unlocks between 1
		// s and 2 s.
		foreach (int frames in new[] { 30, 30, 220, 20 })
		{
			Engine.Frames(frames);
			locks += Locked;
		}
		Assert.Equal(expected, locks);
	}

	// The ad button with no ad ready, an ad closed unrewarded, and double miles rewarded:
	// the feedback, then the coins and total distance saved, and whether the free armor offer is used.
	[Theory]
	[InlineData("", 500, "", "|0|0|0")]
	[InlineData("", 500, "closed", "|0|0|1")]
	[InlineData("F offer_faily_mile_club=1", 1500, "rewarded", "Distance doubled!|25|1500|1")]
	public void AdButtonRewardsOnlyAWatchedAd(string setup, float distance, string sdk, string expected)
	{
		Launch();
		GameOver(distance, setup);
		if (sdk != "") GalriTraUtils.THIS.OnVideoLoaded();
		Engine.Tap(Dialog + "Buttons/Button");
		// The ad is asked for only when a video is loaded.
		Assert.Equal(sdk != "", LogHas("showVideoReward"));
		if (sdk == "rewarded") GalriTraUtils.THIS.OnVideoRewarded();
		if (sdk != "") GalriTraUtils.THIS.OnVideoClosed();
		Assert.Equal("U", Locked);
		string feedback = TextAt("HUD/GameOver/TransactionStatus/Text");
		GameData.Load();
		// GetValueOrDefault gives 0 for a missing stat; a closed ad still marks the free armor
		// offer used though nothing is saved, while the rewarded double miles save 25 coins and a
		// total of 1500.
		Assert.Equal(expected, feedback + "|" + GameData.GetTotalCoinCount() + "|" + GameData.GetTravelledDistanceTotal() + "|" + MissionsSystem.Stats.GetValueOrDefault("offer_armor_free"));
	}

	[Fact]
	public void AnOffersShopStaysOnTopAndBackGoesOnThroughOneMapStep()
	{
		Launch();
		GameOver(500, "F");
		// The cloned button opens the shop, which stays on top while the map is closed.
		Engine.Tap(Dialog + "Buttons/Button(Clone)");
		Engine.Frames(30);
		Assert.True(Engine.Find("HUD/IAPShop").activeSelf && !WorldMap.open);
		Engine.Tap("HUD/IAPShop/Back");
		// Back goes on through the map, which logs its screen exactly once before the game-over
		// banner shows.
		TapThroughMap();
		Assert.Single(Engine.Log, l => l.Contains("screen=Map"));
		Assert.True(LogHas("GameOverBannerDisplayed"));
	}

	[Theory]
	[InlineData("fb.armor.1", "Purchased", "offer_armor_small")]
	[InlineData("fb.shield.2", "Purchased", "offer_shield_large")]
	[InlineData("fb.mguns.1", "Purchased", "offer_lmg_small")]
	[InlineData("fb.rockets.2", "Purchased", "offer_missiles_large")]
	[InlineData("fb.multipickup.3", "Purchased", "offer_megapack_large")]
	[InlineData("fb.distance.1", "Purchased", "")]
	[InlineData("fb.armor.1", "Failed", "")]
	public void StorePurchasesCountTheirPackStat(string product, string state, string expected)
	{
		Launch();
		StoreManager.TransactionUpdated(product, Enum.Parse<StoreManager.SKPaymentTransactionState>(state));
		// Only offer_ stats are listed, a value of 1 as the bare key: a .1 product counts the
		// small pack, .2 and .3 the large, and the distance product or a failed purchase records
		// none.
		Assert.Equal(expected, string.Join(" ", MissionsSystem.Stats.Where(kv => kv.Key.StartsWith("offer_")).Select(kv => kv.Key + (kv.Value == 1 ? "" : "=" + kv.Value))));
	}
}
