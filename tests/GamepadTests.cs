/*
 * Checks gamepad and TV remote input. It covers when a controller takes over from touch, how the
 * selection moves between menu buttons and is saved and restored around popups, how a device name
 * maps keys to pad buttons and D-pad axes, and the start screen's secret code. Boot sets joystick
 * names before launch, like already connected devices. Other tests connect a pad after launch and
 * wake it with a stick push or a button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Pad = Gamepad.Button;

public class GamepadTests : GameTest
{
	// The launch creates the Gamepad on the Global object; the device's joysticks are already connected.
	void Boot(params string[] joysticks)
	{
		// Names set before Launch are seen by the Gamepad that the launch creates.
		Engine.SetJoystickNames(joysticks);
		Launch();
	}

	static void Press(KeyCode key)
	{
		Engine.Key(key);
		Engine.Frames(2);
	}

	[Fact]
	public void ControllerTakesOverAndPlaysFromTheStartScreen()
	{
		Launch();
		Engine.SetJoystickNames("Xbox Wireless Controller");
		// A one-frame stick push to 0.8 switches to the pad; returning the axis to 0 stops it from
		// moving further.
		Engine.SetAxis("Y axis", 0.8f);
		Engine.Frame();
		Engine.SetAxis("Y axis", 0);
		Assert.True(Gamepad.UsingGamepad());
		// The pad takes over with the splash's controller button selected. Button 0 moves on to
		// Play, and pressing it again starts the game.
		Assert.Same(Engine.Find("HUD/TransitionsMenu/Splash/TapIcon/ControllerButton"), Gamepad.GetCurrentlySelected());
		Press(KeyCode.JoystickButton0);
		Engine.Frames(30);
		Assert.Same(Engine.Find("HUD/TransitionsMenu/Landing/Play"), Gamepad.GetCurrentlySelected());
		Press(KeyCode.JoystickButton0);
		Engine.Frames(30);
		Assert.True(Engine.Find("HUD/Game").activeInHierarchy);
	}

	[Fact]
	public void TheStickReachesEveryButtonOfTheMainMenu()
	{
		// A saved run followed by a relaunch gives the main menu its full set of buttons. The
		// click and 30 frames get past the splash.
		Launch();
		GameData.travelledDistance = 400;
		GameData.ApplySessionStats();
		GameData.Save();
		Engine.Reset();
		Launch();
		Engine.Click(10, 10);
		Engine.Frames(30);
		Engine.SetJoystickNames("Xbox Wireless Controller");
		// The pad's Y axis is inverted: Y+ moves down.
		var reached = new System.Collections.Generic.HashSet<string>();
		// Each move is a one-frame push to ±0.8 followed by a release. The 10 frames between moves
		// make each push count on its own.
		foreach (string move in new[] { "Y+", "X+", "X+", "Y-", "Y-", "Y-", "Y-", "X-", "X-", "X-", "Y-" })
		{
			Engine.SetAxis(move[0] + " axis", move[1] == '+' ? 0.8f : -0.8f);
			Engine.Frame();
			Engine.SetAxis(move[0] + " axis", 0);
			Engine.Frames(10);
			GameObject selected = Gamepad.GetCurrentlySelected();
			// Buttons are recorded as parent/name because some names repeat under different rows.
			reached.Add(selected.transform.parent.name + "/" + selected.name);
		}
		// All eight buttons must be reached; order and repeats do not matter.
		foreach (string button in new[] { "Start/Play", "Start/Empty", "Customization/MapButton", "NotificationArea/Item(Clone)",
			"Customization/ShopButton", "Main/IAPShopButton", "Main/SettingsButton", "Main/CompassButton" })
			Assert.Contains(button, reached);
	}

	[Fact]
	public void APopupAndThePackScreenTakeThePadsSelectionAndGiveItBack()
	{
		Launch();
		GameData.travelledDistance = 400;
		GameData.ApplySessionStats();
		Engine.Click(10, 10);
		Engine.Frames(30);
		Engine.SetJoystickNames("Xbox Wireless Controller");
		// Tapping the notification opens its offer. Button 0 on that offer logs accepted=False.
		Assert.True(Engine.Tap("HUD/TransitionsMenu/Main/NotificationArea/Item(Clone)"));
		Engine.Frames(2);
		Press(KeyCode.JoystickButton0);
		Assert.True(LogHas("NotificationOffer tag=FailyMilesOffer accepted=False"));
		AllPacksScreen.handleOpenPack("pack.starter");
		Engine.Frames(2);
		// Button 1 leaves the pack screen, and the selection goes back to Play.
		Press(KeyCode.JoystickButton1);
		Assert.Same(Engine.Find("HUD/TransitionsMenu/Main/ButtonRow/Start/Play"), Gamepad.GetCurrentlySelected());
	}

	[Fact]
	public void StickMovesAlongLinkedButtonsUntilATouch()
	{
		// A row built here, on scene 1's event system.
		Launch();
		var module = EventSystem.current.GetComponent<DraranorStandaloneInputModule>();
		var left = new GameObject("Left").AddComponent<UnityEngine.UI.Button>();
		var right = new GameObject("Right").AddComponent<UnityEngine.UI.Button>();
		var hidden = new GameObject("Hidden").AddComponent<UnityEngine.UI.Button>();
		var popup = new GameObject("Popup").AddComponent<UnityEngine.UI.Button>();
		right.transform.position = new Vector3(100, 0, 0);
		hidden.transform.position = new Vector3(50, 0, 0);
		hidden.gameObject.SetActive(false);
		int clicks = 0;
		right.onClick.AddListener(() => clicks++);
		// The inactive Hidden button lies between Right and Left, both in the link list and in
		// position, and is passed over.
		Gamepad.LinkButtonsHorizontally(new[] { right, hidden, left });
		Gamepad.SetFirstButtonForNavigation(left);
		Assert.Null(Gamepad.GetCurrentlySelected());

		// A connected pad plus a stick push switches the input module to the pad's X axis with the
		// vertical axis inverted.
		Engine.SetJoystickNames("Generic X-Box pad");
		Engine.SetAxis("X axis", 0.8f);
		Engine.Frame();
		Engine.SetAxis("X axis", 0);
		Engine.Frame();
		Assert.True(Gamepad.UsingGamepad());
		Assert.Same(right.gameObject, Gamepad.GetCurrentlySelected());
		Assert.Equal("X axis", module.horizontalAxis);
		Assert.True(module.verticalAxisInvert);
		Press(KeyCode.JoystickButton0);
		Assert.Equal(1, clicks);
		// Push selects the popup's button. Pop, followed by a frame, returns to the first button
		// for navigation, Left, rather than Right, which was selected before.
		Gamepad.PushFirstButtonForNavigation(popup);
		Assert.Same(popup.gameObject, Gamepad.GetCurrentlySelected());
		Gamepad.PopFirstButtonForNavigation();
		Engine.Frame();
		Assert.Same(left.gameObject, Gamepad.GetCurrentlySelected());

		// A touch returns control to touch input and clears the module's horizontal axis.
		Engine.Touch(10, 10, TouchPhase.Began);
		Engine.Frame();
		Assert.False(Gamepad.UsingGamepad());
		Assert.Null(module.horizontalAxis);
	}

	[Theory]
	[InlineData("Android TV Remote", KeyCode.KeypadEnter, Pad.ACTION, true)]
	[InlineData("Amazon Fire TV Remote", KeyCode.JoystickButton0, Pad.ACTION, false)]
	[InlineData("NVIDIA Corporation NVIDIA Controller v01.04", KeyCode.JoystickButton1, Pad.BACK, true)]
	[InlineData("Generic X-Box pad", KeyCode.JoystickButton3, Pad.CAMERA, true)]
	[InlineData("Generic X-Box pad", KeyCode.JoystickButton2, Pad.SCREENSHOT, true)]
	[InlineData("Generic X-Box pad", KeyCode.UpArrow, Pad.UP, false)]
	public void JoystickNameMapsDevice(string name, KeyCode key, Pad button, bool acts)
	{
		// Each device name picks a key layout. The row's key counts as the row's button and
		// switches to the pad only where acts is true; in the other rows neither happens.
		Boot(name);
		Engine.SetKey(key, true);
		Engine.Frame();
		Assert.Equal(acts, Gamepad.UsingGamepad());
		Assert.Equal(acts, Gamepad.GetButton(button));
	}

	[Theory]
	[InlineData(0.4f, false)]
	[InlineData(-0.6f, true)]
	public void StickTakesOverPastHalfWay(float y, bool takes)
	{
		// 0.4 stays under half way, while -0.6 passes it, so the direction of the push does not
		// matter.
		Boot("Generic X-Box pad");
		Engine.SetAxis("Y axis", y);
		Engine.Frame();
		Assert.Equal(takes, Gamepad.UsingGamepad());
	}

	[Theory]
	[InlineData(1, false)]
	[InlineData(4, true)]
	public void TvRemoteIsThereOnlyOnATv(int uiMode, bool tv)
	{
		// With a uiMode answer of 4, the up arrow counts as a remote even with no joystick named;
		// with 1 it does not.
		AndroidDevice.answers["getCurrentModeType"] = uiMode;
		Boot();
		Engine.SetKey(KeyCode.UpArrow, true);
		Engine.Frame();
		Assert.Equal(tv, Gamepad.UsingGamepad());
	}

	[Fact]
	public void EscapeDropsToTouchWhereBackAndMenuWork()
	{
		Boot("Generic X-Box pad");
		Press(KeyCode.JoystickButton0);
		Assert.True(Gamepad.UsingGamepad());
		// Escape leaves pad mode but still registers as BACK, and Menu registers as MENU.
		Engine.Key(KeyCode.Escape);
		Engine.Frame();
		Assert.False(Gamepad.UsingGamepad());
		Assert.True(Gamepad.GetButtonDown(Pad.BACK));
		Engine.Key(KeyCode.Menu);
		Engine.Frame();
		Assert.True(Gamepad.GetButton(Pad.MENU));
	}

	[Theory]
	[InlineData("Android TV Remote", new[] { KeyCode.UpArrow }, "", 0, 1)]
	[InlineData("Android TV Remote", new[] { KeyCode.UpArrow, KeyCode.DownArrow }, "", 0, 0)]
	[InlineData("Android TV Remote", new[] { KeyCode.LeftArrow }, "", -1, 0)]
	[InlineData("Generic X-Box pad", new[] { KeyCode.JoystickButton0 }, "6th axis", 0, -0.7f)]
	[InlineData("Generic X-Box pad", new[] { KeyCode.JoystickButton0 }, "5th axis", 0.7f, 0)]
	public void DPadAxes(string name, KeyCode[] held, string axis, float x, float y)
	{
		// Arrow keys give ±1 on the D-pad, and opposite arrows cancel to 0. On the pad, a 6th axis
		// of 0.7 reads as D-pad Y -0.7 (inverted), and a 5th axis of 0.7 reads as X 0.7.
		Boot(name);
		foreach (KeyCode k in held)
			Engine.SetKey(k, true);
		if (axis != "")
			Engine.SetAxis(axis, 0.7f);
		Engine.Frame();
		Assert.Equal(x, Gamepad.GetAxis(Gamepad.Axis.D_PAD_X), 3);
		Assert.Equal(y, Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y), 3);
	}

	/// <summary>
	/// This is the code sequence: up, up, down, down, left, right, left, right.
	/// </summary>
	static readonly KeyCode[] code = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow,
		KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow };

	[Theory]
	[InlineData(true, 0, 1)]
	[InlineData(true, 3, 0)]
	[InlineData(false, 0, 0)]
	public void SecretCodeOnTheStartScreen(bool onStartScreen, int wrongAfter, int raised)
	{
		Boot("Android TV Remote");
		// Hiding the start screen's menu stops the code from being counted.
		if (!onStartScreen)
			Engine.Hide("HUD/TransitionsMenu");
		int n = 0;
		Gamepad.OnDraranorSecretCode += () => n++;
		for (int i = 0; i < code.Length; i++)
		{
			// A stray Right arrow before the fourth key breaks the sequence, so nothing is raised.
			// When wrongAfter is 0, no stray key is added.
			if (i == wrongAfter && i > 0)
				Press(KeyCode.RightArrow);
			Press(code[i]);
		}
		Assert.Equal(raised, n);
	}
}
