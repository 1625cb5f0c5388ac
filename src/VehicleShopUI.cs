using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The shop panel's vehicles page: steps through the listed vehicles, showing each one's picture,
/// name and whether it is owned or its coin price; Garage opens an owned one in the garage.
/// </summary>
public class VehicleShopUI : MonoBehaviour
{
	/// <summary>Vehicle index to show on the next open; -1 shows the first listed.</summary>
	public static int showThisVehicle = -1;

	public Text itemLabel, indexLabel, statusLabel;
	public Image preview;
	public Button previousButton, nextButton, garageButton;

	VehicleInfo[] items;
	int current;

	void Awake()
	{
		previousButton.onClick.AddListener(() => Move(-1));
		nextButton.onClick.AddListener(() => Move(1));
		garageButton.onClick.AddListener(OpenInGarage);
	}

	void OnEnable()
	{
		items = ShopManager.selectedTheme > -1 ? VehicleInfoSet.instance.GetThemeLocationVehicles(ShopManager.selectedTheme) : VehicleInfoSet.instance.data;
		current = Mathf.Max(0, Array.FindIndex(items, v => v.index == showThisVehicle));
		showThisVehicle = -1;
		Show();
	}

	void Move(int step)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		current = (current + step + items.Length) % items.Length;
		Show();
	}

	void Show()
	{
		VehicleInfo vehicle = items[current];
		itemLabel.text = vehicle.label;
		indexLabel.text = (current + 1) + "/" + items.Length;
		bool owned = GameData.GetVehicleAvailable(vehicle.index);
		if (owned)
			statusLabel.text = Translation.Get("shop.owned");
		else
			statusLabel.text = vehicle.GetCanPurchaseWithCoins() ? vehicle.GetCoinsCost().ToString() : string.Empty;
		// The garage lists owned items only.
		garageButton.gameObject.SetActive(owned);
		preview.sprite = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, vehicle.index);
	}

	void OpenInGarage()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		VehicleScreen.showThisVehicle = items[current].index;
		CustomizationManager.openTo = CustomizationManager.State.Vehicles;
		GameManager.instance.GoToScene(GameManager.GARAGE_SCENE, true);
	}
}
