using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A HUD screen that its Back button, or the pad's Back (Escape), leaves for the screen it was
/// opened from.
/// </summary>
public class HUDScreen : MonoBehaviour
{
	protected HUDManager.Screen lastScreen;
	Button backButton;

	protected virtual void Awake()
	{
		backButton = transform.Get<Button>("Back");
		backButton.Set(Back);
	}

	protected virtual void OnEnable()
	{
		lastScreen = HUDManager.instance.GetLastScreen();
		Gamepad.SetFirstButtonForNavigation(backButton);
	}

	void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
			Back();
	}

	protected virtual void Back()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		HUDManager.instance.GoToScreen(lastScreen);
	}
}
