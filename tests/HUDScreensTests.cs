/*
 * Tests that drive the main menu's screens by tapping paths in the HUD hierarchy. EnterMain writes
 * savegame.json and missions.json into saveFolder before Launch, so the game starts with the given
 * coins and armor, a total distance of 300 and a finished three-run mission, and then it clicks
 * past the splash. Each test then taps buttons or presses Escape to go back, and checks which
 * objects are active, their text, log lines or the save reloaded from disk.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HUDScreensTests : GameTest
{
	const string Main = "HUD/TransitionsMenu/Main/";

	// Past the splash to the main menu, with a save that holds a run done, coins and power-ups.
	void EnterMain(int coins = 0, int armor = 0)
	{
		Directory.CreateDirectory(saveFolder);
		// A total distance above zero is what opens Main rather than Landing, so the Main paths
		// below exist.
		File.WriteAllText(Path.Combine(saveFolder, "savegame.json"), "{\"coins\":" + coins + ",\"totalDistance\":300,\"armor\":" + armor + "}");
		// The completed runs.3 mission is what the missions test reads as the first row's Done
		// mark.
		File.WriteAllText(Path.Combine(saveFolder, "missions.json"), "{\"stats\":{\"runs\":3},\"completed\":[\"runs.3\"]}");
		Launch();
		Engine.Click(10, 10);
		Engine.Frames(30);
	}

	static bool Shown(string path) { return Engine.Find(path).activeInHierarchy; }

	[Fact]
	public void SettingsLeadsToCreditsAndMoreGamesAndBackToTheMenu()
	{
		EnterMain();
		Assert.True(Engine.Tap(Main + "SettingsButton"));
		Assert.True(Engine.Tap("HUD/Settings/Credits"));
		// Escape acts as back; the two frames let the screen change settle before the next tap.
		Engine.Key(KeyCode.Escape);
		Engine.Frames(2);
		Assert.True(Engine.Tap("HUD/Settings/MoreGames"));
		Assert.True(Engine.Tap("HUD/MoreGames/Back"));
		Engine.Key(KeyCode.Escape);
		Engine.Frames(2);
		Assert.True(Shown(Main + "SettingsButton"));
		// Credits and More Games stay inside the game, so no device activity is started.
		Assert.False(LogHas("startActivity"));
	}

	[Fact]
	public void TheShopShowsStorePricesAndBuyAsksTheStore()
	{
		EnterMain();
		Assert.True(Engine.Tap(Main + "IAPShopButton"));
		Engine.Frame();
		const string Item = "HUD/IAPShop/Items/fb.armor.1/";
		// Before the store answers, the item shows Unavailable; ProductsReceived then puts the
		// store's price string on the buy label.
		Assert.True(Shown(Item + "Unavailable"));
		StoreManager.ProductsReceived(new[] { new StoreProduct { productId = "fb.armor.1", price = "$0.99" } });
		Assert.Equal("$0.99", TextAt(Item + "Buy/Text"));
		Assert.True(Engine.Tap(Item + "Buy"));
		// Buying only sends the request, and the simulated store refuses it, as the log line
		// shows.
		Assert.True(LogHas("payment for fb.armor.1 refused"));
		Assert.True(Engine.Tap("HUD/IAPShop/Back"));
		Assert.True(Shown("GameManager/PlayerVehicle") && Shown(Main + "IAPShopButton"));
	}

	[Fact]
	public void APowerUpTakenIsUsedOnceAndGivenToTheNextRun()
	{
		EnterMain(armor: 1);
		// With one armor saved, the first tap takes it and the second returns false, leaving the
		// count at 0.
		Assert.True(Engine.Tap(Main + "ButtonRow/Start/Add"));
		Assert.True(Engine.Tap("HUD/PowerupSelectScreen/Armor"));
		Assert.False(Engine.Tap("HUD/PowerupSelectScreen/Armor"));
		Assert.Equal("0", TextAt("HUD/PowerupSelectScreen/Armor/Count"));
		Engine.Key(KeyCode.Escape);
		Engine.Frames(2);
		Assert.True(Shown(Main + "ButtonRow/Start/Empty"));
		Assert.True(Engine.Tap(Main + "ButtonRow/Start/Play"));
		Engine.Frames(30);
		// The run starts with Armor active at 30, and the reloaded save shows that the armor was
		// spent.
		Assert.Equal(30, GameManager.instance.playerVehicle.abilityManager.active[Vehicle.Ability.Armor]);
		GameData.Load();
		Assert.Equal(0, GameData.GetTotalArmorCount());
	}

	[Fact]
	public void MissionsShowTheRanksMissionsAndWhichAreDone()
	{
		EnterMain();
		Assert.True(Engine.Tap(Main + "CompassButton"));
		Transform list = Engine.Find("HUD/Missions/List").transform;
		// Rows follow the missions' order; only the first, done by the saved runs.3, shows its
		// Done mark.
		Assert.Equal("Finish 3 runs", list.GetChild(0).Get<Text>().text);
		Assert.Equal("Travel 1000 m in all", list.GetChild(1).Get<Text>().text);
		Assert.True(list.GetChild(0).Find("Done").gameObject.activeSelf);
		Assert.False(list.GetChild(1).Find("Done").gameObject.activeSelf);
	}

	[Fact]
	public void ThePrizeSpendsTwoHundredCoinsOnAnEligibleItem()
	{
		// 250 saved coins less the 200-coin prize leave 50 in the reloaded save, and the prize
		// label must match a vehicle or costume that is now available.
		EnterMain(250);
		HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
		string prize = TextAt("HUD/Prize/Prize");
		GameData.Load();
		Assert.Equal(50, GameData.GetTotalCoinCount());
		Assert.True(System.Array.Exists(VehicleInfoSet.instance.data, v => v.label == prize && GameData.GetVehicleAvailable(v.index))
			|| System.Array.Exists(CostumeInfoSet.instance.data, c => c.label == prize && GameData.GetCostumeAvailable(c.index)));
	}
}
