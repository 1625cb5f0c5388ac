/*
 * Tests the pack screen: opening a pack by id through AllPacksScreen.handleOpenPack, its header
 * and cells, the buy button and saving once the store lists its products, the purchase status
 * text, the order of contents, the map's pack button and the grid's orientation. PlayStore hands
 * StoreManager.ProductsReceived a price list in micros and steps one frame so the screen can
 * refresh. Shown lists the Name text of active cells in order, and Active checks a path under the
 * pack screen, with Active("") meaning the screen itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PackTests : GameTest
{
	const string Pack = "HUD/PackScreen", Cells = Pack + "/Scrollview/Viewport/Content";

	void Open(string pack)
	{
		Launch();
		AllPacksScreen.handleOpenPack(pack);
		Engine.Frames(2);
	}

	// The store's answer with the starter pack's prices in micros; a negative price leaves that product out.
	static void PlayStore(long pack, long minivan, long icecream, long tracksuit)
	{
		var all = new List<StoreProduct>();
		string[] ids = { "pack.starter", "brakes.vehicle.minivan", "brakes.vehicle.icecream", "brakes.costume.tracksuit" };
		long[] prices = { pack, minivan, icecream, tracksuit };
		// Each price becomes text by dividing micros by 1e6, so 4000000 gives "$4", and a negative
		// value leaves that product out of the answer.
		for (int i = 0; i < ids.Length; i++)
			if (prices[i] >= 0)
				all.Add(new StoreProduct { productId = ids[i], priceAmountMicros = prices[i], price = "$" + prices[i] / 1e6 });
		StoreManager.ProductsReceived(all.ToArray());
		Engine.Frame();
	}

	static Transform Cell(int i) { return Engine.Find(Cells).transform.GetChild(i); }

	static List<string> Shown()
	{
		var names = new List<string>();
		foreach (Transform c in Engine.Find(Cells).transform)
			if (c.gameObject.activeSelf)
				names.Add(c.Find("Name").GetComponent<Text>().text);
		return names;
	}

	static bool Active(string path) { return Engine.Find(Pack + "/" + path).activeInHierarchy; }

	[Fact]
	public void OpeningAPackShowsItsTitleAndContentsAndACellOpensItsItem()
	{
		Open("pack.starter");

		Assert.Equal("Starter Pack", TextAt(Pack + "/Header/Text"));
		Assert.Equal(new[] { "Minivan", "Ice Cream Truck", "Tracksuit" }, Shown());
		// Cell 0 is the Minivan, whose render sprite is Vehicle.1; it has no bonus coins, while
		// the second cell shows +500.
		Assert.Equal("Vehicle.1", Cell(0).Find("ItemRender").GetComponent<Image>().sprite.name);
		Assert.NotEqual(Cell(0).Find("Icon").GetComponent<Image>().sprite, Cell(2).Find("Icon").GetComponent<Image>().sprite);
		Assert.False(Cell(0).Find("BonusCoins").gameObject.activeSelf);
		Assert.Equal("+500", Cell(1).Find("BonusCoins/Text").GetComponent<Text>().text);
		// In a run the store gives no price: no buy button, no saving.
		Assert.False(Active("Buy"));
		Assert.Equal("", TextAt(Pack + "/Savings"));

		// The Stub cell opens the shop panel on the Minivan and closes the pack screen; the shop's
		// Back reopens the same pack.
		Assert.True(Engine.Tap(Cells + "/Stub"));
		Engine.Frames(5);
		Assert.False(Active(""));
		Assert.Equal("Minivan", TextAt("HUD/ShopPanel/Vehicles/Label"));
		Assert.True(Engine.Tap("HUD/ShopPanel/Back"));
		Engine.Frames(5);
		Assert.Equal("Starter Pack", TextAt(Pack + "/Header/Text"));

		// Escape closes the pack screen.
		Engine.Key(KeyCode.Escape);
		Engine.Frames(2);
		Assert.False(Active(""));
	}

	[Fact]
	public void TheHalloweenPackWearsItsLocationsBackgroundBackFromAnItem()
	{
		// As the Halloween notification's tap opens it.
		Open("pack.halloween2");
		// The skin is set once the pack is open; the location's background is checked after the
		// item and back, when the screen is shown again.
		PackScreen.packSkin = 11;
		Assert.True(Engine.Tap(Cells + "/Stub"));
		Engine.Frames(5);
		Assert.True(Engine.Tap("HUD/ShopPanel/Back"));
		Engine.Frames(5);
		Assert.Equal("Halloween Pack", TextAt(Pack + "/Header/Text"));
		Assert.Equal("SpookyHollow_Background", Engine.Find(Pack + "/BG").GetComponent<Image>().sprite.name);
		Assert.DoesNotContain(Engine.Log, l => l.Contains("Exception"));
	}

	[Theory]
	[InlineData(4000000, 1000000, "Save 20%", true)]
	[InlineData(4000000, -1, "", true)]		// an item without a price
	[InlineData(-1, 1000000, "", false)]	// the pack without a price
	public void BuyButtonShowsThePriceAndTheSavingAgainstTheItemsSum(long pack, long minivan, string saving, bool buy)
	{
		Open("pack.starter");
		// Pack 4, items 1 + 2 + 2 = 5, so the saving is 1 / 5 = 20%; with an item unpriced there
		// is no saving, and with the pack unpriced there is neither saving nor buy button.
		PlayStore(pack, minivan, 2000000, 2000000);

		Assert.Equal(buy, Active("Buy"));
		if (buy)
			Assert.Equal("$4", TextAt(Pack + "/Buy/BG/Text"));
		Assert.Equal(saving, TextAt(Pack + "/Savings"));
	}

	[Theory]
	[InlineData("owned", "You already own everything in this pack.")]
	[InlineData("deferred", "Waiting for approval...")]
	[InlineData("Purchasing", "Purchasing...")]
	[InlineData("Purchased", "Purchase successful!")]
	[InlineData("Failed", "Purchase failed.")]
	[InlineData("Canceled", "Purchase failed.")]
	public void StatusReplacesTheBuyButton(string state, string status)
	{
		Launch();
		if (state == "owned")
		{
			GameData.SetVehicleUnlocked(1);
			GameData.SetVehicleUnlocked(2);
			GameData.SetCostumeUnlocked(3);
		}
		else if (state == "deferred")
			StoreManager.TransactionUpdated("pack.starter", StoreManager.SKPaymentTransactionState.Deferred);
		AllPacksScreen.handleOpenPack("pack.starter");
		PlayStore(4000000, 1000000, 2000000, 2000000);

		// Upper-case states are store states sent after a tap; the tap alone is refused and leaves
		// Buy shown until the update arrives, while owned and deferred are set up before the pack
		// opens.
		if (char.IsUpper(state[0]))
		{
			Assert.True(Engine.Tap(Pack + "/Buy"));
			Assert.True(LogHas("payment for pack.starter refused"));
			Assert.True(Active("Buy"));
			StoreManager.TransactionUpdated("pack.starter", Enum.Parse<StoreManager.SKPaymentTransactionState>(state));
			Engine.Frame();
		}

		Assert.Equal(status, TextAt(Pack + "/TransactionStatus/Text"));
		Assert.True(Active("TransactionStatus"));
		Assert.False(Active("Buy"));
		// The items are granted only when they were already owned or the pack was Purchased.
		Assert.Equal(state != "Purchasing" && state != "Failed" && state != "Canceled" && state != "deferred", GameData.GetVehicleAvailable(2) && GameData.GetCostumeAvailable(3));
	}

	[Theory]
	[InlineData("pack.desert", new[] { "Monster Truck", "Stuntman", "Starter Pack" })]
	[InlineData("pack.christmas3", new[] { "Snow Tank", "Yeti" })]
	public void ContentsAreOrderedVehiclesCostumesPacks(string pack, string[] names)
	{
		Open(pack);

		// Contents run vehicles, then costumes, then packs; the first cell, a vehicle, shows its
		// ability badge.
		Assert.Equal(names, Shown());
		Assert.True(Cell(0).Find("SpecialAbility").gameObject.activeSelf);
		if (names.Length == 3)
		{
			// A nested pack has no ability badge, and its cell opens nothing.
			Assert.False(Cell(2).Find("SpecialAbility").gameObject.activeSelf);
			// Clicking the nested pack's cell leaves the pack screen open.
			Cell(2).GetComponent<Button>().onClick.Invoke();
			Engine.Frame();
			Assert.True(Active(""));
		}
	}

	[Fact]
	public void TheMapsPackButtonOpensThePackAndBackReopensTheMap()
	{
		// A player who has driven, so the main menu and its map button show.
		Directory.CreateDirectory(saveFolder);
		File.WriteAllText(Path.Combine(saveFolder, "savegame.json"), "{\"totalDistance\":100,\"appliedDistance\":100,\"costumes\":[0,1],\"driverCostumes\":[0,1]}");
		Launch();
		// The generous frame counts let the splash, menu and map transitions finish.
		Engine.Click(500, 500);
		Engine.Frames(200);
		Assert.True(Engine.Tap("HUD/TransitionsMenu/Main/ButtonRow/Customization/MapButton"));
		Engine.Frames(100);
		Assert.True(Engine.Tap("WorldMap/Canvas/Area/Viewport/Content/MapleHills"));
		Engine.Frames(100);

		// The map's Pack option hides WorldMap and opens the starter pack; Back reopens the map on
		// Maple Hills' menu.
		Assert.True(Engine.Tap("WorldMap/Canvas/Menu/Panel/Options/Pack"));
		Engine.Frame();
		Assert.False(Engine.Find("WorldMap").activeSelf);
		Assert.Equal("Starter Pack", TextAt(Pack + "/Header/Text"));

		Assert.True(Engine.Tap(Pack + "/Back"));
		Engine.Frames(5);
		Assert.False(Active(""));
		Assert.True(Engine.Find("WorldMap/Canvas/Menu").activeInHierarchy);
		Assert.Equal("Maple Hills", TextAt("WorldMap/Canvas/Menu/Panel/Name/Value"));
	}

	[Theory]
	[InlineData(1280, 720, true)]
	[InlineData(720, 1280, false)]
	public void TheGridRunsInARowOnLandscapeAndAColumnOnPortrait(int width, int height, bool landscape)
	{
		Open("pack.starter");
		// The screen size is changed after opening, and two frames let the layout follow.
		Screen.width = width;
		Screen.height = height;
		Engine.Frames(2);

		GridLayoutGroup grid = Engine.Find(Cells).GetComponent<GridLayoutGroup>();
		// Landscape fixes the row count and scrolls horizontally; portrait fixes the column count
		// and does not.
		Assert.Equal(landscape ? GridLayoutGroup.Constraint.FixedRowCount : GridLayoutGroup.Constraint.FixedColumnCount, grid.constraint);
		Assert.Equal(landscape, Engine.Find(Pack + "/Scrollview").GetComponent<ScrollRect>().horizontal);
		// The cell keeps the template's size along the scroll and fills the view across it.
		Assert.Equal(landscape ? 320 : 480, landscape ? grid.cellSize.x : grid.cellSize.y);
	}
}
