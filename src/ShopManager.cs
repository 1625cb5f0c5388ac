using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop panel of the game scene: a vehicles page and a costumes page. It opens on the page
/// of state, listing the items of selectedTheme, and Back returns where it was opened from: a
/// pack, the world map, or the main menu.
/// </summary>
public class ShopManager : MonoBehaviour
{
	public enum State { Vehicles, Costumes, Cars = Vehicles }

	public static State state = State.Vehicles;
	/// <summary>False when opened from the world map, so Back reopens the map on selectedTheme.</summary>
	public static bool returnToMain = true;
	/// <summary>ThemeMapDatabase location whose items are listed; -1 lists every item.</summary>
	public static int selectedTheme = -1;
	/// <summary>The pack an item was opened from, reopened by Back; null when none.</summary>
	static string returnToPack;
	HUDManager.Screen lastScreen;

	public VehicleShopUI vehicleShop;
	public CostumeShopUI costumeShop;
	public Button vehiclesTab, costumesTab, backButton;

	void Awake()
	{
		vehiclesTab.onClick.AddListener(() => Show(State.Vehicles));
		costumesTab.onClick.AddListener(() => Show(State.Costumes));
		backButton.onClick.AddListener(Back);
	}

	void OnEnable()
	{
		lastScreen = HUDManager.instance.GetLastScreen();
		Show(state);
	}

	void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive)
			Back();
	}

	void Show(State newState)
	{
		state = newState;
		vehicleShop.gameObject.SetActive(newState == State.Vehicles);
		costumeShop.gameObject.SetActive(newState == State.Costumes);
	}

	void Back()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
		HUDManager.instance.GoToScreen(lastScreen);
		if (returnToPack != null)
			AllPacksScreen.instance.GoToPack(returnToPack);
		else if (!returnToMain)
			WorldMap.instance.OpenMap(selectedTheme);
		else
			GameManager.instance.ShowVehicle();

		returnToMain = true;
		selectedTheme = -1;
		returnToPack = null;
	}

	/// <summary>Opens the shop on an item of a pack: shopType 0 a vehicle, 1 a costume.</summary>
	public static void OpenPackItem(int shopType, int itemIndex, string packID)
	{
		state = shopType == 0 ? State.Vehicles : State.Costumes;
		if (shopType == 0)
			VehicleShopUI.showThisVehicle = itemIndex;
		else
			CostumeShopUI.showThisCostume = itemIndex;
		selectedTheme = -1;
		returnToPack = packID;
		HUDManager.instance.GoToScreen(HUDManager.Screen.ShopPanel);
	}
}
