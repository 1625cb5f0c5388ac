/*
 * Plays out the end of a run on the game over screen. It covers shown distances and the
 * best-distance reward, the revive offer's rules, where Home, Restart and Back lead, which banners
 * appear, and the remove-ads purchase. Saved builds a save after a launch by applying runs and
 * coins. EndRun then starts a run, sets its distance, crashes and leaves the crash screen, then
 * closes the popup offer so the game over screen can be read through TextAt and Shown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameOverTests : GameTest
{
	/// <summary>
	/// Restart is a path relative to Over, and it also serves as a button value in the theory data
	/// below.
	/// </summary>
	const string Over = "HUD/GameOver/", Restart = "BottomRowButtons/RestartPowerups/Restart";

	// A save of `runs` runs of `best` m and `coins` coins; unless told, its map has been shown to the end.
	void Saved(float best, int coins, int runs = 1, bool mapShown = true)
	{
		Launch();
		for (int i = 0; i < runs; i++)
		{
			GameData.travelledDistance = best;
			// Each ApplySessionStats counts one run at travelledDistance, so the loop sets both
			// the run count and the best distance.
			GameData.ApplySessionStats();
		}
		GameData.AddCoinsByAd(coins);
		if (mapShown)
		{
			// Marking the whole distance total as applied leaves nothing for the map to show at
			// the next game over.
			GameData.AddDistanceFromAds(9000);
			GameData.SetAppliedDistanceTotal(GameData.GetTravelledDistanceTotal());
		}
	}

	// A run of `run` m starts and crashes; End (or Escape) leads to the game over, whose offer is closed.
	void EndRun(float run, bool escape = false)
	{
		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		GameManager.instance.StartGameIntro();
		GameData.travelledDistance = run;
		HUDManager.instance.GoToScreen(HUDManager.Screen.Crashed);
		// These frames let the crash screen come up before End or Escape is given.
		Engine.Frames(5);
		if (escape) Engine.Key(KeyCode.Escape); else Engine.Tap("HUD/Crashed/EndButton");
		Engine.Frames(60);
		Engine.Tap(Over + "PopupOfferDialog/Dialog/Close");
		Engine.Frames(30);
	}

	static bool Shown(string path) { return Engine.Find(path).activeInHierarchy; }

	[Fact]
	public void ARunPastTheBestShowsItsDistancesAndPaysTheBestRewardOnce()
	{
		Saved(300, 0);
		EndRun(600, true);
		Assert.Equal("600", TextAt(Over + "Distances/Last"));
		Assert.Equal("Best: 600 m", TextAt(Over + "Distances/Best"));
		Assert.True(Shown(Over + "Distances/BestDistanceReward"));
		// The best-distance reward of 20 coins is paid once, shown in the HUD and written to
		// savegame.json.
		Assert.Equal(20, GameData.GetTotalCoinCount());
		Assert.Equal("20", TextAt("HUD/CommonScreen/Coins"));
		Assert.Contains("\"coins\":20,", System.IO.File.ReadAllText(System.IO.Path.Combine(saveFolder, "savegame.json")));

		// Back from another screen nothing is applied or paid again; a sign-in now reports the run.
		HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
		HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
		Engine.Frames(30);
		Assert.Equal("600", TextAt(Over + "Distances/Last"));
		Assert.Equal(20, GameData.GetTotalCoinCount());
		// The count is two runs, the saved one and this one; returning to game over did not add a
		// third.
		Assert.Equal(2, MissionsSystem.Stats["runs"]);
		SocialPlatformStandIn.allowSignIn = true;
		Assert.True(Engine.Tap(Over + "Leaderboard"));
		// The leaderboard receives the 600 m best multiplied by 1000.
		Assert.Equal(600000, SocialPlatformStandIn.leaderboardScores["failyleaderboard"]);
		// After Engine.Reset, the 600 m best is read back from the save.
		Engine.Reset();
		Assert.Equal(600, GameData.GetTravelledDistanceMax());
	}

	[Theory]
	[InlineData(900, 19, 1200, true)]	// too few coins
	[InlineData(900, 50, 450, true)]	// under 500 m
	[InlineData(1000, 50, 750, true)]	// at most 75% of the best and 2000 m
	[InlineData(900, 50, 1200, false)]	// revives switched off remotely
	public void AReviveIsNotOfferedAgainstItsRules(float best, int coins, float run, bool revives)
	{
		// Each row breaks one rule. 19 coins is short of the 20-coin revive, 450 m is under 500 m,
		// 750 m is exactly 75% of a 1000 m best, and the last row has revives switched off.
		Saved(best, coins);
		RemoteSettings.SetValue("revives", revives);
		RemoteSettings.ForceUpdate();
		EndRun(run);
		Assert.False(Shown(Over + "ReviveDialog"));
		Assert.True(Shown(Over + "Banners"));
	}

	[Fact]
	public void AnAcceptedReviveSpendsCoinsAndGoesOnButNotTwiceInARow()
	{
		// A 4000 m best and a 2500 m run qualify, so the offer shows; accepting it costs 20 of the
		// 50 coins.
		Saved(4000, 50);
		EndRun(2500);
		Assert.Equal("Revive for 20 coins?", TextAt(Over + "ReviveDialog/Dialog/Text"));
		Assert.True(Engine.Tap(Over + "ReviveDialog/Dialog/Buttons/Button(Clone)"));
		Engine.Frames(60);
		Assert.Equal(30, GameData.GetTotalCoinCount());
		Assert.True(Shown("HUD/Game"));
		Assert.InRange(GameData.travelledDistance, 2501f, 2560f);	// on from 2500

		// A crash straight after a revive gets no offer. After Restart, a fresh run of 2900 m gets
		// the offer again.
		EndRun(2800);
		Assert.False(Shown(Over + "ReviveDialog"));
		Engine.Tap(Over + Restart);
		Engine.Frames(60);
		EndRun(2900);
		Assert.True(Shown(Over + "ReviveDialog"));
	}

	[Theory]
	[InlineData("Home", 0, "TransitionsMenu", false)]
	[InlineData(Restart, 0, "Game", false)]
	[InlineData("Back", 0, "TransitionsMenu", false)]
	[InlineData("Home", 4, "VehicleTrial", false)]	// a trial offer is due after 5 runs
	[InlineData(Restart, 4, "VehicleTrial", true)]
	[InlineData(Restart, -1, null, false)]			// a finished trial: vehicle selection
	public void HomeAndRestartGoToATrialOfferOrAfterAFinishedTrialToVehicleSelection(string button, int runs, string screen, bool quick)
	{
		// Max with 1 ensures the finished-trial row, whose runs is -1, still saves one run.
		Saved(300, 0, Mathf.Max(runs, 1));
		if (runs < 0)
		{
			// A trial of vehicle 3 followed by two 10 m runs uses the trial up, so leaving the
			// game over goes to vehicle selection.
			GameData.ActivateTrial(3);
			for (int i = 0; i < 2; i++) { GameData.travelledDistance = 10; GameData.ApplySessionStats(); }
		}
		EndRun(400);
		if (button == "Back") Engine.Key(KeyCode.Escape);
		else Assert.True(Engine.Tap(Over + (button == "Home" ? "BottomRowButtons/Home" : button)));
		Engine.Frames(60);
		// Vehicle selection is scene 3 and everything else is scene 1, where the named HUD screen
		// must be showing. Only Restart into a trial offer sets quickRestart.
		Assert.Equal(screen == null ? 3 : 1, SceneManager.GetActiveScene().buildIndex);
		Assert.True(screen == null || Shown("HUD/" + screen));
		Assert.Equal(quick, StartScreen.quickRestart);
	}

	[Theory]
	[InlineData("", 0, "RemoveAds RaceGhost WatchReplay MissionsBanner", null)]
	[InlineData("", 150, "PrizeBanner RemoveAds RaceGhost WatchReplay MissionsBanner", "30 coins till your next prize")]
	[InlineData("", 240, "PrizeBanner RemoveAds RaceGhost WatchReplay MissionsBanner", "Win a prize!")]
	[InlineData("bought", 0, "RaceGhost WatchReplay MissionsBanner", null)]
	[InlineData("map", 0, "MapProgress PrizeBanner RemoveAds RaceGhost WatchReplay MissionsBanner", "Win a prize!")]	// +250 on the map
	[InlineData("noreplay", 0, "RemoveAds MissionsBanner", null)]
	[InlineData("xpromo", 0, "RemoveAds xPromo RaceGhost WatchReplay MissionsBanner", null)]
	public void BannersShowOnlyWhenEligible(string setup, int coins, string banners, string prize)
	{
		// Only the map row leaves map progress unshown, so only it adds the map's coins and logs
		// screen=Map.
		Saved(300, coins, 1, setup != "map");
		if (setup == "bought")
			StoreManager.TransactionUpdated("brakes.removeads", StoreManager.SKPaymentTransactionState.Purchased);
		if (setup == "noreplay")
		{
			// A world built without recording, as a revived run's.
			BrakesReplayManager.DisableRecordingNextRun();
			GameManager.instance.Restart();
			Engine.Frames(30);
		}
		// The loaded and available flags are set together, and only the xpromo row sets them true.
		XPromo.instance.loaded = XPromo.instance.available = setup == "xpromo";
		EndRun(400);
		TapThroughMap();

		var shown = new System.Collections.Generic.List<string>();
		// Only banners that are active themselves count, in child order, so their order is part of
		// the expected string.
		foreach (Transform b in Engine.Find(Over + "Banners/Content").transform)
			if (b.gameObject.activeSelf) shown.Add(b.name);
		Assert.Equal(banners, string.Join(" ", shown));
		if (prize != null)
			Assert.Contains(prize, TextAt(Over + "Banners/Content/PrizeBanner/OnAppear/Text") + TextAt(Over + "Banners/Content/PrizeBanner/OnConsume/Text"));
		// The Replay button follows whether the run was recorded.
		Assert.Equal(setup != "noreplay", Shown(Over + "Replay"));
		Assert.Equal(setup == "map", LogHas("screen=Map"));
	}

	[Fact]
	public void TheRemoveAdsBannerBuysThroughTheStoreAndShowsItsStates()
	{
		Saved(300, 0);
		EndRun(400);
		const string Banner = Over + "Banners/Content/RemoveAds/", Dialog = "HUD/DynamicDialog/Dialog/";
		// Tapping the banner before any price has arrived shows Loading... until ProductsReceived
		// fills in the dialog's price button.
		Assert.True(Engine.Tap(Banner + "OnAppear/Button"));
		Assert.Equal("Loading...", TextAt(Banner + "OnConsume/Text"));
		StoreManager.ProductsReceived(new[] { new StoreProduct { productId = "brakes.removeads", price = "$1.99" } });
		Assert.Equal("$1.99", TextAt(Dialog + "Buttons/Button/Text"));
		Assert.True(Engine.Tap(Dialog + "Buttons/Button"));
		Assert.True(LogHas("StoreManager: payment for brakes.removeads"));

		// Purchasing and Purchased each show on the banner and in the status text; Purchased also
		// opens a thank-you dialog.
		StoreManager.TransactionUpdated("brakes.removeads", StoreManager.SKPaymentTransactionState.Purchasing);
		Assert.Equal("Purchasing...", TextAt(Banner + "OnAppear/Text"));
		Assert.Equal("Purchasing...", TextAt(Over + "TransactionStatus/Text"));
		StoreManager.TransactionUpdated("brakes.removeads", StoreManager.SKPaymentTransactionState.Purchased);
		Assert.Equal("Purchase successful!", TextAt(Banner + "OnAppear/Text"));
		Assert.Equal("Thank you!", TextAt(Dialog + "Title"));
	}
}
