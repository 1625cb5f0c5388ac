/*
 * Tests the game's start: the splash scene runs into the transition menu, and a save written by
 * one launch is read back by the next.
 */
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
	const string Menu = "HUD/TransitionsMenu/";

	[Fact]
	public void SplashLeadsToStartScreenAndAClickEntersTheLandingMenu()
	{
		// Scene 0 is loaded directly; after 200 frames the splash has played its audio and
		// destroyed itself, while Global survives into the menu and no exception is logged.
		Engine.LoadScene(0);
		Engine.Frames(2);
		Sprite logo = Engine.Find("Splash/Logos/Loader").GetComponent<UnityEngine.UI.Image>().sprite;
		Assert.Equal(new Vector2(230, 40), new Vector2(logo.texture.width, logo.texture.height));
		Engine.Frames(198);
		Assert.True(LogHas("Analytics: OpenScreen screen=Splash"));
		Assert.True(LogHas("[audio] play SplashAudio"));
		Assert.Null(Engine.Find("Splash"));
		Assert.NotNull(GameObject.Find("Global"));
		Assert.True(Engine.Find(Menu + "Splash").activeSelf);
		Assert.Equal("READY!", TextAt(Menu + "Splash/Present/Text"));
		Assert.DoesNotContain(Engine.Log, l => l.Contains("Exception"));

		Engine.Click(10, 10);
		Engine.Frames(30);
		Assert.False(Engine.Find(Menu + "Splash").activeSelf);
		Assert.True(Engine.Find(Menu + "Landing").activeSelf);
		Assert.False(Engine.Find(Menu + "Main").activeSelf);
	}

	[Theory]
	[InlineData(0f, "Landing")]
	[InlineData(350f, "Main")]
	public void ASavedGameIsLoadedAndItsDistanceChoosesTheMenu(float travelled, string menu)
	{
		Launch();
		Assert.Equal(0, GameData.GetTotalCoinCount());
		// Coins and distance are saved, the engine is reset and the game relaunched; the 40 coins
		// return, and distance 0 opens Landing while 350 opens Main.
		GameData.AddCoinsByAd(40);
		GameData.travelledDistance = travelled;
		GameData.ApplySessionStats();
		GameData.Save();

		Engine.Reset();
		Launch();
		Assert.Equal(40, GameData.GetTotalCoinCount());
		Engine.Click(10, 10);
		Engine.Frames(30);
		Assert.True(Engine.Find(Menu + menu).activeSelf);
	}
}
