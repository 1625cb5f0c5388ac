using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings screen: it opens the credits and the more games screen, which both come back
/// here.
/// </summary>
public class SettingsScreen : HUDScreen
{
	protected override void Awake()
	{
		base.Awake();
		transform.Get<Button>("Credits").Set(() => Open(HUDManager.Screen.Credits));
		transform.Get<Button>("MoreGames").Set(() => Open(HUDManager.Screen.MoreGames));
	}

	protected override void OnEnable()
	{
		// Back from credits or more games keeps the screen that settings was opened from.
		HUDManager.Screen opener = lastScreen;
		base.OnEnable();
		if (lastScreen == HUDManager.Screen.Credits || lastScreen == HUDManager.Screen.MoreGames)
			lastScreen = opener;
	}

	void Open(HUDManager.Screen screen)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		HUDManager.instance.GoToScreen(screen);
	}
}
