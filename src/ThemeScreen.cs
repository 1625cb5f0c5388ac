using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The garage's theme page: names and shows a theme (one that a vehicle unlocks), with Back to
/// the vehicles.
/// </summary>
public class ThemeScreen : MonoBehaviour
{
	/// <summary>ThemeInfoSet index to show on the next open; -1 shows the current theme.</summary>
	public static int showThisTheme = -1;

	public Text themeLabel;
	public Image themeIcon;
	public Button backButton;

	void Awake()
	{
		backButton.onClick.AddListener(Back);
	}

	void OnEnable()
	{
		int index = showThisTheme > -1 ? showThisTheme : ThemeInfo.currentIndex;
		showThisTheme = -1;
		BrakesThemeInfo theme = ThemeInfoSet.instance.data[index] as BrakesThemeInfo;
		themeLabel.text = Translation.Get(theme.themeUIname);
		themeIcon.sprite = theme.themeIcon;
	}

	void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive)
			Back();
	}

	void Back()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		CustomizationManager.instance.SetState(CustomizationManager.State.Vehicles);
	}
}
