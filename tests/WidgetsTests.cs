/*
 * Checks HUD widgets: translated credits, the more-games page and its Back route, the special
 * ability window, the speedometer needle and the garage's swipe carousel. GoTo switches screen and
 * runs one frame before inspecting it. OpenGarage loads the vehicle selection scene and returns
 * the carousel controller, so tests can hook its callbacks and drive its pointer events directly.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class WidgetsTests : GameTest
{
	static void GoTo(HUDManager.Screen screen)
	{
		HUDManager.instance.GoToScreen(screen);
		Engine.Frame();
	}

	static bool Shown(HUDManager.Screen screen) { return Engine.Find("HUD/" + screen).activeSelf; }

	[Fact]
	public void CreditsHeadingsAreTranslatedLongestFirstAndBackGoesToSettings()
	{
		// A second language; "3D Art" is inside "Lead 3D Artist".
		string folder = Path.Combine(AppContext.BaseDirectory, "Resources/Common/Translations/Test");
		Directory.CreateDirectory(folder);
		// Three Common keys; the result must keep Lead 3D Artist whole, so the shorter heading
		// must not be replaced inside it.
		File.WriteAllText(Path.Combine(folder, "Common.txt"), "credits.createdby=Auteurs\ncredits.leadartist=Chef Artiste 3D\ncredits.3dart=Art 3D\n");
		// The folder is removed in finally so the extra language never outlives a failing
		// assertion.
		try
		{
			Launch();
			Translation.SetLanguage("Test");
			GoTo(HUDManager.Screen.Credits);
			string text = TextAt("HUD/Credits/Text (1)/BrakesCredits");
			Assert.StartsWith("Auteurs\n", text);
			Assert.Contains("\nChef Artiste 3D\n", text);
			Assert.Contains("\nArt 3D\n", text);
		}
		finally
		{
			Directory.Delete(folder, true);
		}
		// Back from the credits returns to Settings.
		Engine.Key(KeyCode.Escape);
		Engine.Frames(2);
		Assert.True(Shown(HUDManager.Screen.Settings));
	}

	[Fact]
	public void AGameButtonOpensItsPageAndBackSkipsCredits()
	{
		Launch();
		GoTo(HUDManager.Screen.Settings);
		GoTo(HUDManager.Screen.MoreGames);
		GoTo(HUDManager.Screen.Credits);
		// The history is Settings, MoreGames, Credits, MoreGames, yet Back from the last MoreGames
		// must land on Settings.
		GoTo(HUDManager.Screen.MoreGames);
		const string More = "HUD/MoreGames/Landscape/";
		Assert.False(Engine.Find(More + "Scroll View/Viewport/Content/FB").activeSelf);
		Assert.True(Engine.Tap(More + "Scroll View/Viewport/Content/FR"));
		// The banner's analytics line is followed directly by the store URL it opens.
		int i = Engine.Log.FindIndex(l => l.Contains("DraranorScreenBanner game=FailyRider tapped=True"));
		Assert.Equal("OpenURL: https://play.google.com/store/apps/details?id=com.brake.breakjourney", Engine.Log[i + 1]);

		Engine.Key(KeyCode.Escape);
		Engine.Frames(2);
		Assert.True(Shown(HUDManager.Screen.Settings));
	}

	[Fact]
	public void TheSpecialWindowShowsOnlyTheSelectedAbilityAndFollowsAChange()
	{
		Launch();
		string[] icons = { "Money", "Missiles", "Shield", "LMG", "Armor" };
		// The lambda reads the icons anew on each call, so it follows the change below.
		Func<string[]> shown = () => Array.FindAll(icons, n => Engine.Find("HUD/Game/SpecialWindow/" + n).activeSelf);
		SpecialWindow.selectedAbility = Vehicle.Ability.Shield;
		GoTo(HUDManager.Screen.Game);
		Assert.Equal(new[] { "Shield" }, shown());
		SpecialWindow.selectedAbility = Vehicle.Ability.None;
		Engine.Frame();
		Assert.Empty(shown());
	}

	// Base 0, peak 50, min 120, max -120.
	[Theory]
	[InlineData(25f, 0f)]
	[InlineData(0f, 120f)]
	[InlineData(90f, -120f)]
	public void TheNeedleFollowsTheVehiclesSpeedWithinItsRange(float speed, float angle)
	{
		Launch();
		// The needle goes from 120 at speed 0 to -120 at 50, so 25 gives 0, and 90 is held at
		// -120. DeltaAngle turns the Euler z of 240 into -120.
		GameManager.instance.playerVehicle.rBody.velocity = new Vector3(0, 0, speed);
		GoTo(HUDManager.Screen.Game);
		float z = Engine.Find("HUD/Game/SpeedoNeedle").transform.localEulerAngles.z;
		Assert.Equal(angle, Mathf.DeltaAngle(0, z), 2);
	}

	SnapListController OpenGarage()
	{
		Launch();
		GameManager.instance.LoadVehicleSelectionScene(false);
		Engine.Frames(30);
		return Engine.Find("Garage/Canvas/SwipeArea").GetComponent<SnapListController>();
	}

	[Fact]
	public void DraggingTheCarouselPastARadiusStepsTheShownScreen()
	{
		OpenGarage();
		// The label is a one-based index over the count.
		Assert.Equal("1/3", TextAt("Garage/Canvas/VehicleScreen/Index"));
		Engine.Drag("Garage/Canvas/SwipeArea", -300, 0);
		Engine.Frames(30);
		Assert.Equal("2/3", TextAt("Garage/Canvas/VehicleScreen/Index"));
	}

	[Fact]
	public void ARefusedStepPinsTheCarouselAndPausedItStaysAtZero()
	{
		SnapListController swipe = OpenGarage();
		int asked = 0;
		// The hook adds each requested direction and refuses every step.
		swipe.onDirectionIncrement = d => { asked += d; return false; };
		Engine.Drag("Garage/Canvas/SwipeArea", -300, 0);
		Engine.Frame();
		Assert.Equal(1, asked);
		// A refused step leaves progression at 0.5 after one frame, and it settles back to 0
		// within 60 frames.
		Assert.Equal(0.5f, swipe.progression);
		Engine.Frames(60);
		Assert.Equal(0f, swipe.progression, 2);

		// The themes screen pauses the carousel.
		CustomizationManager.instance.SetState(CustomizationManager.State.Themes);
		Engine.Drag("Garage/Canvas/SwipeArea", 300, 0);
		Engine.Frame();
		// While paused, the drag changes neither progression nor the hook's count.
		Assert.Equal(0f, swipe.progression);
		Assert.Equal(1, asked);
	}

	// Within a radius of the centre, under 0.15 s, moved under sqrt(32).
	[Theory]
	[InlineData(50f, 2f, 1, true)]
	[InlineData(250f, 0f, 1, false)]
	[InlineData(0f, 10f, 1, false)]
	[InlineData(0f, 0f, 6, false)]
	public void OnlyAQuickStillTapNearTheCentreFocuses(float x, float travel, int frames, bool focus)
	{
		// Cases: x 50 with 2 px of travel focuses. x 250 is outside the radius. 10 px exceeds
		// sqrt(32), about 5.66. 6 frames at 1/30 s is 0.2 s, over 0.15 s.
		SnapListController swipe = OpenGarage();
		bool focused = false;
		swipe.onFocusClick = () => focused = true;
		Vector2 centre = swipe.transform.position;
		// One event is built at the centre offset by x and moved before OnPointerUp, so travel is
		// its whole displacement.
		var e = new PointerEventData(EventSystem.current) { position = centre + new Vector2(x, 0) };
		swipe.OnPointerDown(e);
		Engine.Frames(frames);
		e.position += new Vector2(0, travel);
		swipe.OnPointerUp(e);
		Assert.Equal(focus, focused);
	}
}
