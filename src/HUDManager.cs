using UnityEngine;

/// <summary>
/// The game scene's HUD: one child object per Screen, named after it; only the current one is
/// active.
/// </summary>
public class HUDManager : MonoBehaviour
{
	public enum Screen
	{
		TransitionsMenu,
		Game,
		Crashed,
		GameOver,
		Settings,
		Credits,
		MoreGames,
		IAPShop,
		ShopPanel,
		PowerupSelectScreen,
		Missions,
		Prize,
		VehicleTrial
	}

	public static HUDManager instance;

	Screen current = Screen.TransitionsMenu;
	Screen last = Screen.TransitionsMenu;

	void Awake()
	{
		instance = this;

		// The first active screen is the current one; any other is switched off.
		bool found = false;
		foreach (Screen screen in System.Enum.GetValues(typeof(Screen)))
		{
			GameObject screenObject = GetScreenObject(screen);
			if (!screenObject.activeSelf)
				continue;
			if (found)
			{
				screenObject.SetActive(false);
				continue;
			}
			current = last = screen;
			found = true;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	GameObject GetScreenObject(Screen screen)
	{
		return transform.Find(screen.ToString()).gameObject;
	}

	/// <summary>
	/// Switches the current screen off (and any other shown by hand), then the new one on.
	/// </summary>
	public void GoToScreen(Screen screen)
	{
		if (screen == current)
			return;
		last = current;
		current = screen;
		foreach (Screen other in System.Enum.GetValues(typeof(Screen)))
			if (other != current)
				GetScreenObject(other).SetActive(false);
		GetScreenObject(current).SetActive(true);
		Analytics.OpenScreen(screen.ToString());
	}

	/// <summary>
	/// The screen shown before the current one.
	/// </summary>
	public Screen GetLastScreen()
	{
		return last;
	}

	public void GoToEndScreen()
	{
		GoToScreen(Screen.GameOver);
	}
}
