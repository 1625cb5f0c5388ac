using UnityEngine;
using System;

/// <summary>
/// The store's own items (Resources/&lt;root&gt;/ShopItemSet.json): power-up packs, distance packs
/// and remove-ads, and the distance tiers of the miles club.
/// </summary>
public class ShopItemDataSet : ScriptableObject
{
	[Serializable]
	public class ShopItem
	{
		/// <summary>Store product id.</summary>
		public string ID;
		/// <summary>Can be bought again (power-ups, distance); remove-ads can't.</summary>
		public bool consumable;
		/// <summary>What one purchase gives: power-ups of each kind, or metres of distance.</summary>
		public int amount;
	}

	public ShopItem[] data;
	/// <summary>Lower bounds of the miles club tiers, rising.</summary>
	public float[] flyerMileTiers;

	static ShopItemDataSet _instance;
	public static ShopItemDataSet instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<ShopItemDataSet>(Global.ResourceRoot + "/ShopItemSet");
			return _instance;
		}
	}
}
