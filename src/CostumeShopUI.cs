using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The shop panel's costumes page: steps through the listed costumes, showing each one's picture,
/// name and whether it is owned or its coin price; Garage opens an owned one in the garage.
/// </summary>
public class CostumeShopUI : MonoBehaviour
{
	/// <summary>Costume index to show on the next open; -1 shows the first listed.</summary>
	public static int showThisCostume = -1;

	public Text itemLabel, indexLabel, statusLabel;
	public Image preview;
	public Button previousButton, nextButton, garageButton;

	CostumeItemInfo[] items;
	int current;

	void Awake()
	{
		previousButton.onClick.AddListener(() => Move(-1));
		nextButton.onClick.AddListener(() => Move(1));
		garageButton.onClick.AddListener(OpenInGarage);
	}

	void OnEnable()
	{
		items = ShopManager.selectedTheme > -1 ? CostumeInfoSet.instance.GetThemeLocationCostumes(ShopManager.selectedTheme) : CostumeInfoSet.instance.data;
		current = Mathf.Max(0, Array.FindIndex(items, c => c.index == showThisCostume));
		showThisCostume = -1;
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
		CostumeItemInfo costume = items[current];
		itemLabel.text = costume.label;
		indexLabel.text = (current + 1) + "/" + items.Length;
		bool owned = GameData.GetCostumeAvailable(costume.index);
		if (owned)
			statusLabel.text = Translation.Get("shop.owned");
		else
			statusLabel.text = costume.GetCanPurchaseWithCoins() ? costume.GetCoinsCost().ToString() : string.Empty;
		// The garage lists owned items only.
		garageButton.gameObject.SetActive(owned);
		preview.sprite = ItemPreviewSystem.instance.CreateItemSprite((ItemPreviewSystem.ItemType)costume.driver, costume.index);
	}

	void OpenInGarage()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		CostumeScreen.showThisCostume = items[current].index;
		CustomizationManager.openTo = CustomizationManager.State.Costumes;
		GameManager.instance.GoToScene(GameManager.GARAGE_SCENE, true);
	}
}
