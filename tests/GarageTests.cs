/*
 * Drives the garage. It covers buying and equipping vehicles and costumes with coins or through
 * the store, the tabs and their order, the actions each item offers, trial vehicles and deep
 * links. Open writes savegame.json before launch so each test starts from known owned items and
 * coins, and it picks the screen the garage opens to. Prices answers the store with products so
 * that price-dependent actions appear. Actions lists the active buttons under a screen's Actions,
 * which is how most tests read an item's state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALDATO;
using State = CustomizationManager.State;
using S = StoreManager.SKPaymentTransactionState;

public class GarageTests : GameTest
{
	const string V = "Garage/Canvas/VehicleScreen/", C = "Garage/Canvas/CostumeScreen/", G = "Garage/Canvas/";

	// Launches on a save and opens the garage, unless the launch went there (after a finished trial).
	void Open(string vehicles, string costumes = "0,1", int coins = 3000, string more = "", State state = State.Vehicles)
	{
		Directory.CreateDirectory(saveFolder);
		// vehicles, costumes and more are spliced into the JSON as raw text, so more must begin
		// with a comma.
		File.WriteAllText(Path.Combine(saveFolder, "savegame.json"), "{\"coins\":" + coins + ",\"vehicles\":[" + vehicles + "],\"costumes\":[" + costumes + "],\"driverCostumes\":[0,1]" + more + "}");
		Launch();
		// openTo must be set before the garage scene (3) loads. If the launch already went to the
		// garage, the load is skipped.
		CustomizationManager.openTo = state;
		if (Engine.Find("Garage") == null)
			Engine.LoadScene(3);
		Engine.Frames(3);
	}

	static void Prices(params string[] ids)
	{
		StoreManager.ProductsReceived(ids.Select(id => new StoreProduct { productId = id, price = "$2" }).ToArray());
	}

	static string Actions(string s)
	{
		Transform a = Engine.Find(s + "Actions").transform;
		// Only children that are active themselves count, joined by spaces in child order.
		return string.Join(" ", Enumerable.Range(0, a.childCount).Select(a.GetChild).Where(c => c.gameObject.activeSelf).Select(c => c.name));
	}

	[Fact]
	public void VehicleEquipAndCoinPurchase()
	{
		Open("0,3");
		Prices("brakes.vehicle.minivan");
		// Next from vehicle 0 shows vehicle 1. The coin buy takes 1500 of the 3000 coins, appends
		// 1 to the owned list and equips it, so only Play remains.
		Engine.Tap(G + "Next");
		Engine.Tap(V + "Actions/CoinBuy");
		Engine.Tap(G + "ConfirmPopup/Yes");
		Engine.Frames(95);
		Assert.Equal(1500, GameData.GetTotalCoinCount());
		Assert.Contains("\"vehicle\":1,\"vehicles\":[0,3,1]", File.ReadAllText(Path.Combine(saveFolder, "savegame.json")));
		Assert.Equal("Play", Actions(V));

		Engine.Tap(G + "Previous");
		// Equip is offered for the owned vehicle 0, and equipping it logs an analytics event.
		Assert.True(Engine.Tap(V + "Actions/Equip"));
		Assert.Equal(0, GameData.GetVehicle());
		Assert.True(LogHas("Analytics: VehicleSelected vehicle=0"));
		Engine.Tap(V + "Actions/Play");
		Engine.Frames(20);
		Assert.Null(Engine.Find("Garage"));
		// Leaving by Play unloads the garage without any exception in the log.
		Assert.DoesNotContain(Engine.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void CostumeEquipAndCoinPurchase()
	{
		// Starting from 1000 coins, equipping the next costume makes driver 1 active and shows
		// that driver's plinth. Buying the following costume then costs 800, leaving 200, and puts
		// costume 3 on driver 1.
		Open("0", coins: 1000, state: State.Costumes);
		Engine.Tap(G + "Next");
		Engine.Tap(C + "Actions/Equip");
		Assert.Equal(1, GameData.GetDriver());
		Assert.True(Engine.Find("Garage/DriverPlinth/Driver2").activeSelf);
		Prices("brakes.costume.tracksuit");
		Engine.Tap(G + "Next");
		Engine.Tap(C + "Actions/CoinBuy");
		Engine.Frames(95);
		Assert.Equal(200, GameData.GetTotalCoinCount());
		Assert.Equal(3, GameData.GetCostume(1));
		Assert.True(LogHas("CoinsForProduct action=Purchased product=brakes.costume.tracksuit"));
	}

	// The item shown first, then each tab's name and items in order.
	[Theory]
	[InlineData(V, ",\"vehicle\":4", "Monster Truck 2/2|Suburbs:Hatchback,Minivan,Ice Cream Truck|Desert:Dune Buggy,Monster Truck|Snow:Snowmobile,Snow Tank|Halloween:Hearse|My Cars:Golf Cart,Rocket Sleigh")]
	[InlineData(C, ",\"driver\":1,\"driverCostumes\":[0,7]", "Yeti 2/2|Suburbs:Casual,Overalls,Tracksuit,Ice Cream Vendor|Snow:Skier,Yeti|Owned:Astronaut")]
	public void TabsPerThemeSortedByTier(string s, string more, string expected)
	{
		// The string starts with the first item's name and index. Each tab after the first is then
		// opened, and its items are read by tapping Next once per item.
		Open("0,3", "0,1,7,9", more: more, state: s == V ? State.Vehicles : State.Costumes);
		string tabs = TextAt(s + "Item") + " " + TextAt(s + "Index");
		Transform content = Engine.Find(s + "Tabs/Viewport/Content").transform;
		for (int t = 1; t < content.childCount; t++)
		{
			content.GetChild(t).GetComponent<Button>().onClick.Invoke();
			tabs += "|" + content.GetChild(t).GetComponentInChildren<Text>().text + ":";
			// n is the total after the slash in Index; for example, "1/2" gives 2.
			int n = int.Parse(TextAt(s + "Index").Split('/')[1]);
			for (int i = 0; i < n; i++, Engine.Tap(G + "Next"))
				tabs += (i > 0 ? "," : "") + TextAt(s + "Item");
			// After n taps, Next has wrapped round to the first item again.
			Assert.Equal("1/" + n, TextAt(s + "Index"));
		}
		Assert.Equal(expected, tabs);
	}

	[Theory]
	[InlineData(1, null, "Unavailable")]
	[InlineData(7, "brakes.vehicle.hearse", "Unavailable")]
	[InlineData(1, "brakes.vehicle.minivan", "CashBuy CoinBuy Trial")]
	[InlineData(4, "brakes.vehicle.monstertruck", "CashBuy Trial")]
	[InlineData(5, "brakes.vehicle.snowmobile", "CashBuy CoinBuy Trial")]
	public void VehicleActionFollowsOwnershipPriceCoinsAndAds(int vehicle, string product, string expected)
	{
		// showThisVehicle picks the vehicle that is shown when the garage opens.
		VehicleScreen.showThisVehicle = vehicle;
		Open("0,3", coins: 2000);
		// A loaded video makes Trial possible. Without a price the action is Unavailable, and the
		// hearse row is Unavailable even with a price.
		GalriTraUtils.THIS.OnVideoLoaded();
		if (product != null)
			Prices(product);
		Assert.Equal(expected, Actions(V));
		if (!expected.Contains("CoinBuy"))
			return;
		// poor means the vehicle costs more than the 2000 coins. In that case the text is red, the
		// tap shows the not-enough message and no confirm popup appears.
		bool poor = VehicleInfoSet.instance.data[vehicle].coins > 2000;
		Assert.Equal(poor ? Color.red : Color.white, Engine.Find(V + "Actions/CoinBuy/Text").GetComponent<Text>().color);
		Engine.Tap(V + "Actions/CoinBuy");
		Assert.Equal(poor ? Translation.Get("coinsforcars.notenough") : "", TextAt(G + "InfoPopup/Message"));
		Assert.Equal(!poor, Engine.Find(G + "ConfirmPopup").activeSelf);
	}

	// The store answers a purchase of the shown item; a bundled costume is sold as its vehicle.
	[Theory]
	[InlineData(V, S.Purchased, "TransactionStatus", "iap.purchasesuccessful")]
	[InlineData(C, S.Purchased, "TransactionStatus", "iap.purchasesuccessful")]
	[InlineData(V, S.Failed, "TransactionStatus", "iap.transactionfailed")]
	[InlineData(C, S.Deferred, "PurchaseStatus", "iap.transactiondeferred")]
	public void StorePurchaseStates(string s, S answer, string status, string key)
	{
		// Both screens show item 2, so either screen buys the same brakes.vehicle.icecream
		// product.
		VehicleScreen.showThisVehicle = CostumeScreen.showThisCostume = 2;
		Open("0", state: s == V ? State.Vehicles : State.Costumes);
		Prices("brakes.vehicle.icecream");
		Engine.Tap(s + "Actions/CashBuy");
		// The store's updates are sent in order: Purchasing first, then the row's answer.
		foreach (S state in new[] { S.Purchasing, answer })
			StoreManager.TransactionUpdated("brakes.vehicle.icecream", state);
		Assert.True(Engine.Find(s + status).activeSelf);
		Assert.Equal(Translation.Get(key), TextAt(s + status));
		bool bought = answer == S.Purchased;
		// A purchase unlocks both vehicle 2 and costume 2 and equips the one on screen. Otherwise
		// item 0 stays equipped and both buy actions remain.
		Assert.Equal(bought, GameData.GetVehicleAvailable(2) && GameData.GetCostumeAvailable(2));
		Assert.Equal(bought ? 2 : 0, s == V ? GameData.GetVehicle() : GameData.GetCostume(0));
		Assert.Equal(bought ? "Play" : "CashBuy CoinBuy", Actions(s));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TrialAdWithRewardStartsTheTrialAndLeaves(bool rewarded)
	{
		VehicleScreen.showThisVehicle = 1;
		Open("0");
		GalriTraUtils.THIS.OnVideoLoaded();
		Prices("brakes.vehicle.minivan");
		// With a reward, vehicle 1 becomes both the trial and the equipped vehicle, and the garage
		// is left. Without a reward the trial stays -1 and the garage stays open.
		Engine.Tap(V + "Actions/Trial");
		if (rewarded)
			GalriTraUtils.THIS.OnVideoRewarded();
		GalriTraUtils.THIS.OnVideoClosed();
		Engine.Frames(20);
		Assert.Equal(rewarded ? 1 : -1, GameData.GetTrialVehicle());
		Assert.Equal(rewarded ? 1 : 0, GameData.GetVehicle());
		Assert.Equal(rewarded, Engine.Find("Garage") == null);
	}

	// In a trial its vehicle plays and equipping another asks first; a finished one is cleared on leaving.
	[Theory]
	[InlineData(2, "Play", "common.trialrunsleft")]
	[InlineData(0, "Unavailable", "vehicles.trialover")]
	public void TrialVehicleNotesAndLeaving(int runsLeft, string action, string note)
	{
		// The save has vehicle 5 equipped on trial with runsLeft runs remaining; at 0 runs it
		// shows as Unavailable.
		Open("0,3", more: ",\"vehicle\":5,\"trialVehicle\":5,\"trialRunsRemaining\":" + runsLeft);
		Prices();
		Assert.Equal("Snowmobile " + action, TextAt(V + "Item") + " " + Actions(V));
		Assert.Equal(Translation.Format(note, runsLeft), TextAt(V + "Notes/Note/Text"));
		if (runsLeft > 0)
		{
			// Equipping another vehicle from a tab keeps 5 equipped until the cancel-trial popup
			// is confirmed.
			Engine.Tap(V + "Tabs/Viewport/Content/Tab(Clone)");
			Engine.Tap(V + "Actions/Equip");
			Assert.Equal(5, GameData.GetVehicle());
			Assert.Equal(Translation.Get("vehicles.confirmcanceltrial"), TextAt(G + "ConfirmPopup/Message"));
			Engine.Tap(G + "ConfirmPopup/Yes");
		}
		else
			Engine.Tap(V + "Exit");
		Engine.Frames(20);
		// Either way the trial is cleared and vehicle 0 is equipped.
		Assert.Equal(-1, GameData.GetTrialVehicle());
		Assert.Equal(0, GameData.GetVehicle());
	}

	[Theory]
	[InlineData("vehicle/5", V + "Snowmobile")]
	[InlineData("vehicle/brakes.vehicle.tank", V + "Snow Tank")]
	[InlineData("vehicle/10", null)]
	[InlineData("costume/6", C + "Skier")]
	[InlineData("costume/astronaut", C + "Astronaut")]
	[InlineData("costume/-1", null)]
	public void DeepLinkOpensTheGarageOnThatItem(string link, string item)
	{
		Launch();
		// The link becomes the intent's data string, and OnNewIntent is sent to Global with a view
		// action, as the device would send it.
		AndroidDevice.answers["getDataString"] = "failybrakes://" + link;
		GameObject.Find("Global").SendMessage("OnNewIntent", "android.intent.action.VIEW");
		Engine.Frames(10);
		// s is the item's path up to its last slash, so the name read under s completes the
		// expected path. Links to 10 and -1 open no garage.
		string s = item?.Substring(0, item.LastIndexOf('/') + 1);
		Assert.Equal(item, Engine.Find("Garage") == null ? null : s + TextAt(s + "Item"));
	}
}
