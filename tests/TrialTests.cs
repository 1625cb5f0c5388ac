/*
 * Tests the free trial offer of a vehicle. OpenOffer records five short sessions and taps Home on
 * the game over, which brings up the trial screen. Offered maps the footer's upper-cased label
 * back to an index in VehicleInfoSet. The tests answer the offer, read the saved trial state back
 * with GameData.Load, and check which vehicles can be offered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TrialTests : GameTest
{
	const string Trial = "HUD/VehicleTrial/";

	// Five runs end, then the game-over screen's Home asks for the offer.
	void OpenOffer()
	{
		Launch();
		for (int i = 0; i < 5; i++)
		{
			// Each ApplySessionStats call counts one session of 10 m.
			GameData.travelledDistance = 10;
			GameData.ApplySessionStats();
		}
		HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
		Engine.Frames(60);
		Assert.True(Engine.Tap("HUD/GameOver/BottomRowButtons/Home"));
		Engine.Frame();
	}

	static int Offered()
	{
		// Yields -1 when no vehicle's label matches the footer.
		return Array.FindIndex(VehicleInfoSet.instance.data, v => v.label.ToUpper() == TextAt(Trial + "Footer/Text"));
	}

	[Fact]
	public void AcceptStartsTheTrialOnTheOfferedVehicleAndRestarts()
	{
		OpenOffer();
		Assert.True(Engine.Find(Trial).activeSelf);
		Assert.Equal("Try this car for free!", TextAt(Trial + "Header/Text"));
		int offered = Offered();
		// While the offer shows, the player vehicle is hidden and an instance of the offered
		// vehicle's prefab is shown.
		Assert.False(Engine.Find("GameManager/PlayerVehicle").activeSelf);
		Assert.NotNull(Engine.Find(VehicleInfoSet.instance.data[offered].prefabName + "(Clone)"));

		// quickRestart is set before accepting so the test can show that accepting clears it.
		StartScreen.quickRestart = true;
		Engine.Tap(Trial + "Accept");
		Engine.Frames(30);
		Assert.True(LogHas("FreeTrial vehicle=" + offered + " accepted=True garage=False"));
		Assert.True(Engine.Find("HUD/TransitionsMenu").activeSelf);
		Assert.False(StartScreen.quickRestart);
		// Loading from the save shows the trial was stored, not only held in memory.
		GameData.Load();
		Assert.True(GameData.IsTrial());
		Assert.Equal(offered, GameData.GetTrialVehicle());
		Assert.Equal(offered, GameData.GetVehicle());
	}

	// Of ten vehicles 0 is owned, 4, 6, 8 special, 7 not sold; an offer needs over two of the rest.
	[Theory]
	[InlineData(new int[0], new[] { 1, 2, 3, 5, 9 })]
	[InlineData(new[] { 1, 2 }, new[] { 3, 5, 9 })]
	[InlineData(new[] { 1, 2, 3 }, new int[0])]
	public void OnlyUnownedOrdinaryStoreVehiclesAreOfferedWhenMoreThanAFifth(int[] owned, int[] expected)
	{
		Launch();
		foreach (int v in owned)
			GameData.SetVehicleUnlocked(v);
		var seen = new SortedSet<int>();
		// Over 40 random picks, every eligible vehicle is expected to appear. When none is
		// eligible, each try must return false.
		for (int i = 0; i < 40; i++)
		{
			bool offer = VehicleTrialScreen.SetupTrialOffer();
			Assert.Equal(expected.Length > 0, offer);
			if (!offer)
				continue;
			HUDManager.instance.GoToScreen(HUDManager.Screen.VehicleTrial);
			seen.Add(Offered());
			HUDManager.instance.GoToScreen(HUDManager.Screen.TransitionsMenu);
		}
		Assert.Equal(expected, seen);
	}

	[Theory]
	[InlineData("Accept", "Decline")]
	[InlineData("Decline", "Accept")]
	[InlineData("Back", "Accept")]
	public void OnlyTheFirstAnswerCounts(string first, string second)
	{
		OpenOffer();
		// Escape works as the Back answer.
		if (first == "Back")
			Engine.Key(KeyCode.Escape);
		else
			Engine.Tap(Trial + first);
		Engine.Frame();
		Assert.True(Engine.Tap(Trial + second));
		Engine.Frames(30);
		// Exactly one FreeTrial analytics line means the second answer was ignored.
		Assert.Single(Engine.Log.FindAll(l => l.Contains("Analytics: FreeTrial")));
		GameData.Load();
		Assert.Equal(first == "Accept", GameData.IsTrial());
		// Either answer uses up the trial offer.
		Assert.False(GameData.IsTrialAvailable());
		Assert.True(Engine.Find("HUD/TransitionsMenu").activeSelf);
	}
}
