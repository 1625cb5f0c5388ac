using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-app purchase shop screen: one entry per ShopItemDataSet item, made from Items/Item and
/// named by its product id. An entry shows its store price on its Buy button, or Unavailable when
/// the store has none; Buy asks the store for the payment, and GameData grants what it reports
/// bought.
/// </summary>
public class IAPShopScreen : HUDScreen
{
	Transform[] entries;

	protected override void Awake()
	{
		base.Awake();
		ShopItemDataSet.ShopItem[] items = ShopItemDataSet.instance.data;
		Transform template = transform.Find("Items/Item");
		entries = new Transform[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			string id = items[i].ID;
			entries[i] = i == 0 ? template : Instantiate(template, template.parent);
			entries[i].name = id;
			entries[i].Get<Text>("Name").text = id;
			entries[i].Get<Button>("Buy").Set(() => Buy(id));
		}
	}

	void Start()
	{
		StoreManager.GetStoreProducts(Array.ConvertAll(entries, e => e.name), ShowPrices);
	}

	void ShowPrices(Dictionary<string, StoreProduct> products)
	{
		// The store may answer after the scene that held the screen is gone.
		if (this == null)
			return;
		foreach (Transform entry in entries)
		{
			StoreProduct product;
			bool priced = products.TryGetValue(entry.name, out product);
			entry.Find("Buy").gameObject.SetActive(priced);
			entry.Find("Unavailable").gameObject.SetActive(!priced);
			if (priced)
				entry.Get<Text>("Buy/Text").text = product.price;
		}
	}

	void Buy(string id)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		StoreManager.RequestProductPayment(id);
	}

	/// <summary>
	/// The menu hides the vehicle while the shop is open.
	/// </summary>
	protected override void Back()
	{
		base.Back();
		GameManager.instance.ShowVehicle();
	}

	/// <summary>
	/// The flyer miles tier the player's total distance reaches: the last tier whose distance is
	/// not above it, or -1 below the first tier.
	/// </summary>
	public static int GetUsersFlyerMilesTier()
	{
		float[] tiers = ShopItemDataSet.instance.flyerMileTiers;
		float distance = GameData.GetTravelledDistanceTotal();
		int tier = -1;
		while (tier + 1 < tiers.Length && tiers[tier + 1] <= distance)
			tier++;
		return tier;
	}
}
