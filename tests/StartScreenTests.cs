/*
 * Checks the start menu's navigation. EnterMenu launches, records one session of the given
 * distance and clicks past the splash, so 300 m leads to the main menu and 0 m leads to the
 * landing. The tests then tap buttons, click the egg, press Escape or request a pack on return,
 * and inspect which screens are active.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartScreenTests : GameTest
{
	const string Menu = "HUD/TransitionsMenu/";

	// Past the splash: the main menu once a run has gone some way, else the landing.
	void EnterMenu(float travelled = 300f)
	{
		Launch();
		GameData.travelledDistance = travelled;
		GameData.ApplySessionStats();
		Engine.Click(10, 10);
		Engine.Frames(30);
	}

	/// <summary>
	/// activeInHierarchy counts a screen as shown only when its parents are active too.
	/// </summary>
	static bool Active(string path) { return Engine.Find(path).activeInHierarchy; }

	[Theory]
	[InlineData("Main/SettingsButton", "HUD/Settings")]
	[InlineData("Main/IAPShopButton", "HUD/IAPShop")]
	[InlineData("Main/ButtonRow/Customization/ShopButton", "HUD/ShopPanel")]
	[InlineData("Main/ButtonRow/Customization/MapButton", "WorldMap")]
	[InlineData("Main/ButtonRow/Start/Empty", "HUD/PowerupSelectScreen")]
	[InlineData("Main/ButtonRow/Start/Play", "HUD/Game")]
	[InlineData("Main/ButtonRow/Customization/GarageButton", "Garage")]
	public void MainMenuButtonsLeadToTheirScreens(string button, string screen)
	{
		EnterMenu();
		Assert.True(Engine.Tap(Menu + button));
		Engine.Frames(30);
		Assert.True(Active(screen));
		// The game is started only by Play.
		Assert.Equal(screen == "HUD/Game", GameManager.gameStarted);
	}

	[Theory]
	[InlineData("SettingsButton", "HUD/Settings", "HUD/PowerupSelectScreen")]
	[InlineData("PowerupButton", "HUD/PowerupSelectScreen", "HUD/Settings")]
	public void LandingButtonsReachOnlyTheirOwnScreen(string button, string screen, string other)
	{
		EnterMenu(0f);
		Assert.True(Engine.Tap(Menu + "Landing/" + button));
		// Checked right after the tap, with no frames run.
		Assert.True(Active(screen) && !Active(other));
	}

	// Frames (1/30 s) between clicks on the egg at the screen's centre.
	[Theory]
	[InlineData("7,7,7,7,7,7", 1)]
	[InlineData("7,7,8,7,7,7", 0)]
	[InlineData("2,2,2,2,2,2,2,2,2,2", 1)]
	public void SevenQuickClicksOnTheEggHatchItOnce(string gaps, int hatched)
	{
		// Six gaps of 7 frames make seven clicks and hatch the egg. One gap of 8 splits the clicks
		// so that neither part reaches seven. Eleven clicks 2 frames apart hatch it only once.
		EnterMenu();
		int count = 0;
		// The static event counts each hatch.
		StartScreen.onEasterEggHatched += () => count++;
		Engine.Click(640, 360);
		foreach (string gap in gaps.Split(','))
		{
			Engine.Frames(int.Parse(gap));
			Engine.Click(640, 360);
		}
		Engine.Frames(10);
		Assert.Equal(hatched, count);
	}

	[Theory]
	[InlineData("", true)]
	[InlineData("Main/NotificationArea/Item(Clone)", false)]
	[InlineData("Main/ButtonRow/Customization/MapButton", false)]
	[InlineData("Main/ButtonRow/Start/Play", false)]
	[InlineData("pack", false)]
	public void BackSendsTheAppHomeOnlyFromTheBareMenu(string tap, bool home)
	{
		EnterMenu();
		if (tap == "pack")
			AllPacksScreen.instance.GoToPack("pack.desert");
		else if (tap != "")
			Engine.Tap(Menu + tap);
		// The map needs 15 frames to open before Back is pressed; the other cases need one.
		Engine.Frames(tap.Contains("Map") ? 15 : 1);
		// Only log lines after this mark are searched, so lines from earlier steps can't match.
		int mark = Engine.Log.Count;
		Engine.Key(KeyCode.Escape);
		Engine.Frames(2);
		Assert.Equal(home, Engine.Log.Skip(mark).Contains("[device] android.content.Intent.addCategory(android.intent.category.HOME)"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void APackAskedForOnReturnOpensOnlyWithTheFlag(bool flag)
	{
		EnterMenu();
		StartScreen.showThisPackOnOpen = "pack.desert";
		StartScreen.bShowPackOnOpen = flag;
		// The game scene is reloaded with a pack requested. After 3 frames the flag is forced
		// true, so the result shows whether the decision was already taken when the menu opened.
		GameManager.instance.GoToScene(GameManager.GAME_SCENE, true);
		Engine.Frames(3);
		StartScreen.bShowPackOnOpen = true;
		Engine.Frames(3);
		Assert.Equal(flag, Active("HUD/PackScreen"));
	}
}
