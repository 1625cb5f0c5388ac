using UnityEngine;
using System;

/// <summary>
/// One vehicle of the VehicleSet data. index is its place in VehicleInfoSet.data; set is the
/// ThemeMapDatabase content index of its theme, the content's length for a vehicle outside the
/// themes (the garage finds it in its last tab by that value).
/// </summary>
[Serializable]
public class VehicleInfo
{
	public int index;
	/// <summary>Store product id, also the vehicle's id in deep links, packs and analytics.</summary>
	public string id;
	public string label;
	public int set;
	public bool active = true;
	public bool premium;
	public Vehicle.Ability specialAbility = Vehicle.Ability.None;
	/// <summary>Sold in the store.</summary>
	public bool available_store;
	/// <summary>Unlocked by a season (the one named by season) rather than bought.</summary>
	public bool available_secret;
	public string season;
	public int coins;
	public int bonusCoins;
	public string bundledCostumeID;
	public string prefabName;
	public string prefabNameGhost;

	public bool special { get { return specialAbility != Vehicle.Ability.None; } }

	public CostumeItemInfo bundledCostume
	{
		get { return string.IsNullOrEmpty(bundledCostumeID) ? null : CostumeInfoSet.instance.GetCostume(bundledCostumeID); }
	}

	/// <summary>0 when the vehicle has no coin price.</summary>
	public int GetCoinsCost()
	{
		return coins;
	}

	public bool GetCanPurchaseWithCoins()
	{
		return coins > 0;
	}
}
