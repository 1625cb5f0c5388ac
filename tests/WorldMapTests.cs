/*
 * UI tests for the world map screen. Each test writes a save with an applied and a travelled
 * distance, launches the game, opens the map, advances frames so animations settle, and then
 * checks labels, road fills, locks, popups and the saved game data. Where travelled exceeds
 * applied, opening the map plays the pending rewards before the new distance is stored.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldMapTests : GameTest
{
	const string Map = "WorldMap/Canvas/", Road = Map + "Area/Viewport/Content/";

	/// <summary>
	/// The save file must exist before Launch so the game starts from these distances.
	/// </summary>
	void LaunchWithSave(float applied, float travelled)
	{
		Directory.CreateDirectory(saveFolder);
		File.WriteAllText(Path.Combine(saveFolder, "savegame.json"), "{\"totalDistance\":" + travelled + ",\"appliedDistance\":" + applied + "}");
		Launch();
	}

	/// <summary>
	/// activeSelf reads only the object's own flag, so a child of a hidden parent can still count
	/// as on.
	/// </summary>
	static bool On(string path) { return Engine.Find(path).activeSelf; }

	[Fact]
	public void MapButtonOpensTheMapWithItsLabels()
	{
		LaunchWithSave(2600, 2600);
		Engine.Click(100, 100);
		Engine.Frames(100);
		Engine.Tap("HUD/TransitionsMenu/Main/ButtonRow/Customization/MapButton");
		Engine.Frames(300);

		Assert.True(WorldMap.open);
		Assert.Equal("1/7", TextAt(Road + "MapleHills/Label"));
		Assert.Equal("0/4", TextAt(Road + "DustyGulch/Label"));
		Assert.Equal("2400 m to go", TextAt(Road + "FrostbitePass/Label"));
		Assert.True(On(Road + "MapleHills/Selected"));
		Assert.False(On(Map + "LoadingScreen"));
	}

	// The road fills per segment, markers already passed are hidden, locations past the farthest lock.
	[Theory]
	[InlineData(1000, 0.5f, 0f, "DustyGulch", "1000 m to go", 7)]
	[InlineData(3500, 1f, 0.5f, "FrostbitePass", "1500 m to go", 3)]
	[InlineData(5000, 1f, 1f, null, null, 0)]
	public void RoadFillsUpToTheAppliedDistance(float distance, float fill0, float fill1, string next, string togo, int markers)
	{
		// Equal distances leave nothing pending, so the map shows the final state right away.
		LaunchWithSave(distance, distance);
		GameManager.instance.worldMap.OpenMap(-1);
		Engine.Frames(200);

		// The rows fit segments of 2000 m and 3000 m: 1000 gives 0.5 on the first, and 3500 gives
		// (3500-2000)/3000 = 0.5 on the second. Both are compared to 3 decimals.
		Assert.Equal(fill0, Engine.Find(Road + "MapleHills/Road/Fill").GetComponent<Image>().fillAmount, 3);
		Assert.Equal(fill1, Engine.Find(Road + "DustyGulch/Road/Fill").GetComponent<Image>().fillAmount, 3);
		if (next != null)
			Assert.Equal(togo, TextAt(Road + next + "/Label"));
		// The end cap shows only while a further location remains to be reached.
		Assert.Equal(next != null, On(Road + "LineEndCap"));
		Assert.Equal(next == "DustyGulch", On(Road + "DustyGulch/Locked"));
		Assert.Equal(next != null, On(Road + "FrostbitePass/Locked"));
		int shown = 0;
		// Counts the milestone markers that are still visible.
		foreach (Transform m in Engine.Find(Road + "Milestones").transform) shown += m.gameObject.activeSelf ? 1 : 0;
		Assert.Equal(markers, shown);
	}

	[Fact]
	public void DistanceUpdatePopsEachRewardOnceThenApplies()
	{
		LaunchWithSave(400, 2600);
		GameManager.instance.worldMap.OpenMap(-1);
		// Back and dragging wait for the update to be applied.
		Engine.Frame();
		Assert.False(On(Map + "Back") || Engine.Find(Map + "Area").GetComponent<ScrollRect>().enabled);
		var seen = new List<string>();
		// Polls for 600 frames and closes each popup as it appears, so the next one can show. A
		// "+" marks a popup that offered Equip.
		for (int f = 0; f < 600; f++)
		{
			Engine.Frame();
			if (On(Map + "UnlockPopup"))
			{
				seen.Add(TextAt(Map + "UnlockPopup/Panel/Card/Name/Value"));
				Engine.Tap(Map + "UnlockPopup/Panel/Close");
			}
			if (On(Map + "MilestonePopup"))
			{
				string name = TextAt(Map + "MilestonePopup/Panel/Photo/Name");
				seen.Add(name + (On(Map + "MilestonePopup/Panel/Options/Equip") ? "+" : ""));
				// Only the buggy is equipped, which the vehicle check of 3 relies on.
				if (name == "Dune Buggy")
					Engine.Tap(Map + "MilestonePopup/Panel/Options/Equip");
				Engine.Tap(Map + "MilestonePopup/Panel/Options/Done");
			}
		}

		Assert.Equal(new[] { "250 coins", "3 armor+", "Tracksuit+", "Dusty Gulch", "Dune Buggy+", "Explorer+", "500 coins" }, seen);
		Assert.Equal(2600, GameData.GetAppliedDistanceTotal());
		// 250 + 500 coins from the two coin rewards.
		Assert.Equal(750, GameData.GetTotalCoinCount());
		Assert.Equal(3, GameData.GetTotalArmorCount());
		Assert.Equal(3, GameData.GetVehicle());
		Assert.True(GameData.GetCostumeAvailable(3) && GameData.GetCostumeAvailable(4));
		Assert.Equal(1, ThemeInfo.currentIndex);
		Assert.True(On(Map + "Back") && !On(Map + "Continue"));

		// Opened again, nothing is left to pop or grant.
		Engine.Tap(Map + "Back");
		GameManager.instance.worldMap.OpenMap(-1);
		Engine.Frames(200);
		Assert.False(On(Map + "MilestonePopup"));
		Assert.Equal(750, GameData.GetTotalCoinCount());
	}

	[Fact]
	public void TappedLocationIsCentredAndOnlyUnlockedTilesOpenTheShop()
	{
		LaunchWithSave(2600, 2600);
		GameManager.instance.worldMap.OpenMap(-1);
		Engine.Frames(200);

		// FrostbitePass sits at 5000 m, past 2600, so its tile is locked and tapping it keeps the
		// map open.
		Engine.Tap(Road + "FrostbitePass");
		Engine.Frames(100);
		Assert.False(On(Map + "Menu/Panel/Options/Play"));
		Assert.True(On(Map + "Menu/Panel/Items/Tile(Clone)/Locked"));
		Engine.Tap(Map + "Menu/Panel/Items/Tile(Clone)");
		Engine.Frames(60);
		Assert.True(WorldMap.open);

		Engine.Tap(Road + "DustyGulch");
		Engine.Frames(100);
		// Centring is checked as matching x positions within 1 unit.
		Assert.Equal(Engine.Find(Map + "Area/Viewport").transform.position.x, Engine.Find(Road + "DustyGulch").transform.position.x, 1);
		Engine.Tap(Map + "Menu/Panel/Items/Tile(Clone)");
		Engine.Frames(60);
		Assert.False(WorldMap.open);
		Assert.True(On("HUD/ShopPanel"));
		Assert.Equal(1, ShopManager.selectedTheme);
	}
}
