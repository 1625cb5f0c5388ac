using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game scene's manager: starts a run, moves between scenes, shows the player's vehicle and
/// paces interstitial ads between runs. The driving itself is not here: a run's outcome is set
/// in GameData by whoever plays it (here the vehicle's DriveStandIn).
/// </summary>
public class GameManager : MonoBehaviour
{
	public const int GAME_SCENE = 1;
	public const int GARAGE_SCENE = 3;
	public const float SCENE_FADE_TIME = 0.25f;

	public static GameManager instance;
	public static bool gameStarted;
	public static bool gameOver;
	public static bool reviving;

	public Vehicle playerVehicle;
	public WorldMap worldMap;
	public Canvas mainCanvas;

	[NonSerialized] public float bestDistanceAtStart;

	GameObject uiVehicle;
	bool screenshotMode;
	float screenshotModeTime;

	// Interstitial pacing, kept across scene loads.
	static int gamesSinceInterstitial;
	static float lastInterstitialTime;
	static bool interstitialShown;

	void Awake()
	{
		instance = this;
		gameStarted = false;
		gameOver = false;
	}

	void Update()
	{
		// Any tap or Back leaves screenshot mode, but not the tap that entered it.
		if (screenshotMode && Time.unscaledTime > screenshotModeTime
			&& (Input.GetMouseButtonDown(0) || Gamepad.GetButtonDown(Gamepad.Button.BACK)))
		{
			ScreenshotMode();
		}
	}

	public static void LoadSaveGame()
	{
		GameData.Load();
	}

	/// <summary>
	/// Before the game scene loads: a vehicle that brings its own theme sets it.
	/// </summary>
	public static void ConfigureNextScene()
	{
		int theme = GetThemeOverrideForVehicle(GameData.GetVehicle());
		if (theme > -1 && theme != ThemeInfo.currentIndex)
			ThemeInfo.SetTheme(theme);
	}

	/// <summary>
	/// A vehicle whose set is a location not on the map (a seasonal one) brings that location's
	/// theme; -1 for any other vehicle.
	/// </summary>
	public static int GetThemeOverrideForVehicle(int vehicleIndex)
	{
		int set = VehicleInfoSet.instance.data[vehicleIndex].set;
		ThemeMapDatabase.MapLocation[] content = ThemeMapDatabase.instance.content;
		if (set < 0 || set >= content.Length)
			return -1;
		if (Array.IndexOf(ThemeMapDatabase.instance.GetAllValidLocations(), content[set]) >= 0)
			return -1;
		return Array.IndexOf(ThemeInfoSet.instance.data, content[set].theme);
	}

	public static void MuteGame()
	{
		AudioManager.instance.Mute(true);
	}

	public static void UnmuteGame()
	{
		AudioManager.instance.Mute(false);
	}

	/// <summary>
	/// A rewarded ad counts as an ad: the next interstitial waits its full pacing again.
	/// </summary>
	public static void DelayInterstitialAd()
	{
		gamesSinceInterstitial = 0;
		lastInterstitialTime = Time.unscaledTime;
	}

	/// <summary>
	/// Starts a run with the player's vehicle: the world is built ahead of it. The run's session opens
	/// at 0, or goes on from the revived distance that GameData.Revive was given. While a replay is
	/// watched the vehicle is a ghost, so the game over does not count the run.
	/// </summary>
	public void StartGameIntro()
	{
		gameStarted = true;
		gameOver = false;
		if (!reviving)
		{
			GameData.travelledDistance = 0f;
			GameData.thrownDistance = 0f;
			GameData.coinsCollected = 0;
		}
		reviving = false;
		SpecialWindow.selectedAbility = VehicleInfoSet.instance.data[GameData.GetVehicle()].specialAbility;
		bestDistanceAtStart = GameData.GetTravelledDistanceMax();
		playerVehicle.bGhost = BrakesReplayManager.PlayingReplay();
		ShowVehicle();
		playerVehicle.abilityManager.Begin();
		WorldBuilder.instance.StartBuild(playerVehicle.transform);
	}

	/// <summary>
	/// Loads a scene, after a fade when asked; without load the scene already open is kept.
	/// </summary>
	public void GoToScene(int sceneIndex, bool load, bool fade = false)
	{
		if (!load && SceneManager.GetActiveScene().buildIndex == sceneIndex)
			return;
		if (fade)
			Fader.instance.FadeOut(SCENE_FADE_TIME, true, delegate { SceneManager.LoadScene(sceneIndex); });
		else
			SceneManager.LoadScene(sceneIndex);
	}

	/// <summary>
	/// Opens the garage on its vehicles. A finished trial is cleared first unless skipTrial leaves
	/// it for the garage to settle.
	/// </summary>
	public void LoadVehicleSelectionScene(bool fade = true, bool skipTrial = false)
	{
		if (!skipTrial && GameData.IsTrialComplete())
		{
			GameData.ClearTrialVehicle();
			GameData.Save();
		}
		CustomizationManager.openTo = CustomizationManager.State.Vehicles;
		GoToScene(GARAGE_SCENE, true, fade);
	}

	public void LoadCostumeSelectionScene(bool fade = true)
	{
		CustomizationManager.openTo = CustomizationManager.State.Costumes;
		GoToScene(GARAGE_SCENE, true, fade);
	}

	/// <summary>
	/// Reloads the game scene for the next run (StartScreen's quick flags decide whether the menu
	/// shows), showing an interstitial first when the pacing allows.
	/// </summary>
	public void Restart(bool allowInterstitial = true, bool fade = false)
	{
		gamesSinceInterstitial++;
		if (allowInterstitial && InterstitialDue() && InterstitialAd.ShowAd())
		{
			gamesSinceInterstitial = 0;
			lastInterstitialTime = Time.unscaledTime;
			interstitialShown = true;
		}
		GoToScene(GAME_SCENE, true, fade);
	}

	/// <summary>
	/// Interstitials on, ads not bought off, one loaded, the minimums passed and either maximum
	/// reached (the first-time maximums until the first interstitial).
	/// </summary>
	static bool InterstitialDue()
	{
		if (!AdConfiguration.interstitials || GameData.HasPaidToRemoveAds() || !InterstitialAd.IsLoaded())
			return false;
		float seconds = Time.unscaledTime - lastInterstitialTime;
		if (gamesSinceInterstitial < AdConfiguration.minimumGames || seconds < AdConfiguration.minimumSeconds)
			return false;
		int maxGames = interstitialShown ? AdConfiguration.maximumGames : AdConfiguration.maximumGamesFirstTime;
		int maxSeconds = interstitialShown ? AdConfiguration.maximumSeconds : AdConfiguration.maximumSecondsFirstTime;
		return gamesSinceInterstitial >= maxGames || seconds >= maxSeconds;
	}

	public void HideVehicle()
	{
		playerVehicle.gameObject.SetActive(false);
	}

	public void ShowVehicle()
	{
		if (uiVehicle != null)
			Destroy(uiVehicle);
		uiVehicle = null;
		playerVehicle.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows a vehicle's model (or its ghost) where the player's vehicle stands, for menus such as
	/// the trial offer.
	/// </summary>
	public void CreatUIVehicle(int vehicleIndex, bool ghost)
	{
		if (uiVehicle != null)
			Destroy(uiVehicle);
		uiVehicle = null;

		VehicleInfo info = VehicleInfoSet.instance.data[vehicleIndex];
		GameObject prefab = ghost ? BrakesBundleManager.LoadVehicleGhostPrefabSync(info) : BrakesBundleManager.LoadVehiclePrefabSync(info);
		if (prefab != null)
			uiVehicle = Instantiate(prefab, playerVehicle.transform.position, playerVehicle.transform.rotation);
	}

	/// <summary>
	/// Switches screenshot mode: the HUD hides until the next tap.
	/// </summary>
	public void ScreenshotMode()
	{
		screenshotMode = !screenshotMode;
		screenshotModeTime = Time.unscaledTime;
		mainCanvas.enabled = !screenshotMode;
	}
}
