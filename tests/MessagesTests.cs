/*
 * Tests the message features: the main menu's notification area, banners built from
 * DraranorMessages entries at game over, Store actions that open an item, local notifications
 * scheduled on pause, and a full run against a local ReplayServer that serves messages.json. Some
 * tests add entries to DraranorMessages.banners and call FillComplete themselves; the last lets
 * the game fetch them from the URL in MESSAGES_SERVER_URL. Results are read from the HUD hierarchy
 * and from log lines after a mark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MessagesTests : GameTest
{
	void EnterMain()
	{
		Launch();
		// The distance is applied before the click, so the menu reached is Main.
		GameData.travelledDistance = 300f;
		GameData.ApplySessionStats();
		Engine.Click(10, 10);
		Engine.Frames(30);
	}

	[Fact]
	public void TheAreaShowsTheCodedNotificationsAndTheMileClubOfferOpensTheShop()
	{
		EnterMain();
		const string area = "HUD/TransitionsMenu/Main/NotificationArea";
		var items = Engine.Find(area).transform.GetChildren().Where(t => t.gameObject.activeSelf);
		// Only active children count, and the first three titles are compared in order.
		Assert.Equal(new[] { "Miles Club", "Starter Pack", "Desert Pack" }, items.Take(3).Select(t => t.Get<Text>("Title").text));
		// The first cloned item opens a dialog whose button accepts the offer, which logs its tag
		// and opens the IAP shop.
		Assert.True(Engine.Tap(area + "/Item(Clone)"));
		Assert.True(Engine.Tap("HUD/DynamicDialog/Dialog/Buttons/Button(Clone)"));
		Assert.True(LogHas("Analytics: NotificationOffer tag=FailyMilesOffer accepted=True"));
		Assert.True(Engine.Find("HUD/IAPShop").activeSelf);
	}

	[Theory]
	[InlineData("simple", "earn", 0, "image", false, false, "image")]
	[InlineData("simple", "SPEND", 1, "image", true, true, "")]
	[InlineData("xpromo", "spend", 1, "icon", true, true, "icon")]
	[InlineData("xpromo", "gift", 2, "image", false, false, "image")]
	[InlineData("simple", null, 2, "icon", true, false, "")]
	[InlineData("simple", "promo", 2, "icon", false, true, "")]
	public void AMessageBannerTakesItsTypeTextsAndImageOrSdfIcon(string template, string type, int marker, string key, bool sdf, bool buttonColour, string shown)
	{
		Launch();
		Transform system = Engine.Find("HUD/GameOver/Banners").transform;
		for (int i = 0; i < 3; i++)
			system.GetChild(i).Get<Image>().color = new Color(i, 0, 0);	// marks the Earn, Spend and Promo templates
		var message = new DraranorMessages.Banner { id = "msg", template = template };
		// The t9n: prefixed values are translation keys; together they must read "READY! Tap to
		// see more".
		message.data["onAppearMessage"] = "t9n:common.ready";
		message.data["onConsumeMessage"] = "t9n:notification.expand";
		if (type != null) message.data["type"] = type;
		// By the cases, a plain image under "image" becomes the button's sprite, while an SDF
		// image there shows nothing; an SDF image under "icon" shows the icon, and the icon check
		// also needs the green button colour, so without it the check expects false.
		message.images[key] = new DraranorMessages.ImageInfo("res:Common/NotificationIcons/Miles", sdf);
		if (buttonColour) message.colors["button"] = Color.green;
		DraranorMessages.banners.Add(message);
		// FillComplete builds the banners at once, each under Content and named by its message id.
		system.GetComponent<BannerSystem>().FillComplete(null);

		Transform banner = system.Find("Content/msg");
		// The red channel cast back to int tells which template was copied: earn gives 0, spend in
		// any case gives 1, and gift, promo or no type give 2, whatever the template.
		Assert.Equal(marker, (int)banner.Get<Image>().color.r);
		Assert.Equal("READY! Tap to see more", banner.Get<Text>("OnAppear/Text").text + " " + banner.Get<Text>("OnConsume/Text").text);
		Image button = banner.Get<Image>("OnAppear/Button"), icon = banner.Get<Image>("OnAppear/Button/Icon");
		Assert.Equal(shown == "image", button.sprite != null);
		Assert.Equal(shown == "icon", icon.gameObject.activeSelf && icon.sprite != null && button.color == Color.green);
	}

	[Theory]
	[InlineData("vehicle", "brakes.vehicle.minivan", 1)]
	[InlineData("Costume", "brakes.costume.tracksuit", 3)]
	[InlineData("pack", "pack.desert", -1)]
	[InlineData("vehicle", "nosuch", -1)]
	[InlineData("vehicle", null, -1)]
	public void TheStoreActionOpensTheItemOfAKnownId(string type, string id, int item)
	{
		EnterMain();
		var data = new Dictionary<string, object> { { "type", type } };
		if (id != null) data["id"] = id;
		new DraranorMessages.Action("Store", data).Run();
		// Vehicle ids set VehicleScreen.showThisVehicle and others CostumeScreen.showThisCostume;
		// the type match ignores case ("Costume"), and a pack or an unknown or missing id leaves
		// -1.
		Assert.Equal(item, type == "vehicle" ? VehicleScreen.showThisVehicle : CostumeScreen.showThisCostume);
		Engine.Frames(3);
		// The Garage loads only for a known item; a pack opens PackScreen instead.
		Assert.Equal(item >= 0, Engine.Find("Garage") != null);
		Assert.Equal(type == "pack", Engine.Find("HUD/PackScreen")?.activeSelf == true);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void GoingToTheBackgroundSchedulesTheGiftForWhenItIsDueAndFourReminders(bool presentDue)
	{
		Launch();
		// Collecting a present, even of zero coins, starts the wait for the next, so only then is
		// a gift notification scheduled; a present already due gets none.
		if (!presentDue)
			GameData.AddPresentCoins(0);
		int mark = Engine.Log.Count;
		Engine.Pause(true);
		// Pausing first cancels every pending notification, then schedules afresh.
		var expected = new List<string> { "cancelAll()" };
		// The next present is six hours away (a moment less by now).
		if (!presentDue)
			expected.Add("schedule(1, 21599, Your free present is ready!, Open)");
		// Reminders take ids 100 to 103 at 5, 10, 15 and 30 days given in seconds, so the first is
		// 5 × 86400 = 432000, each with its translated retention text and no action.
		int[] days = { 5, 10, 15, 30 };
		for (int i = 0; i < 4; i++)
			expected.Add($"schedule({100 + i}, {days[i] * 86400}, {Translation.Get("pushnotifications.faily.retention." + (i + 1))}, null)");
		// Only the part after "LocalNotifications." of each such line after the mark is compared,
		// in order.
		Assert.Equal(expected, Engine.Log.Skip(mark).Where(l => l.Contains("LocalNotifications.")).Select(l => l.Split("LocalNotifications.")[1]));
	}

	[Fact]
	public void TheServersBannersShowAtGameOverAndTheStoreOneOpensItsVehicle()
	{
		string file = Path.Combine(Directory.CreateDirectory(saveFolder).FullName, "messages.json");
		// Coins gets the earn type and a banner colour as an RGBA array; Van uses the xpromo
		// template with a Store action for the minivan.
		File.WriteAllText(file, "[{\"id\":\"Coins\",\"template\":\"simple\",\"data\":{\"type\":\"earn\"},\"colors\":{\"banner\":[1,0.5,0,1]}}," +
			"{\"id\":\"Van\",\"template\":\"xpromo\",\"action\":{\"type\":\"Store\",\"data\":{\"type\":\"vehicle\",\"id\":\"brakes.vehicle.minivan\"}}}]");
		var server = new ReplayServer(FreePort()) { MessagesFile = file };
		server.Start();
		// The variable points the game at the local server; the finally block stops the server and
		// clears the variable so later tests do not reach it.
		Environment.SetEnvironmentVariable("MESSAGES_SERVER_URL", "http://127.0.0.1:" + server.Port);
		try
		{
			Launch();
			// The fetch runs in the background, so frames are stepped with 5 ms sleeps, up to 1000
			// times, until banners arrive.
			for (int i = 0; i < 1000 && DraranorMessages.banners.Count == 0; i++) { Thread.Sleep(5); Engine.Frame(); }
			const string content = "HUD/GameOver/Banners/Content/";
			// A run ends; the player closes the offer and the map step.
			GameManager.instance.StartGameIntro();
			HUDManager.instance.GoToScreen(HUDManager.Screen.Crashed);
			Engine.Tap("HUD/Crashed/EndButton");
			// An offer dialog and a map step can come before the banners; each pass taps both
			// away, for up to 60 passes of 10 frames, until the Coins banner exists.
			for (int i = 0; i < 60 && Engine.Find(content + "Coins") == null; i++)
			{
				Engine.Tap("HUD/GameOver/PopupOfferDialog/Dialog/Close");
				Engine.Tap("WorldMap/Canvas/Back");
				Engine.Frames(10);
			}
			Assert.True(Engine.Find(content + "Coins").activeInHierarchy);
			// The array [1, 0.5, 0, 1] arrives as the banner's Color.
			Assert.Equal(new Color(1, 0.5f, 0, 1), Engine.Find(content + "Coins").GetComponent<Image>().color);
			// The Van button runs its Store action, which loads the Garage on the minivan.
			Assert.True(Engine.Tap(content + "Van/OnAppear/Button"));
			Engine.Frames(30);
			Assert.Equal("Minivan", TextAt("Garage/Canvas/VehicleScreen/Item"));
		}
		finally
		{
			server.Stop();
			Environment.SetEnvironmentVariable("MESSAGES_SERVER_URL", null);
		}
	}
}
