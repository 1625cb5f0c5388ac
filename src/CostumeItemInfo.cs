using UnityEngine;
using System;

/// <summary>
/// One costume of the CostumeSet data. index is its place in CostumeInfoSet.data; set is the
/// ThemeMapDatabase content index of its theme, the content's length for a costume outside the
/// themes (the garage's last tab); driver is the DriverInfoSet index (0 or 1) of the driver who wears it.
/// </summary>
[Serializable]
public class CostumeItemInfo
{
	/// <summary>Order of CostumeScreen.objectTrails; None means no trail.</summary>
	public enum ObjectTrail { None = -1, Coins, Hearts, Stars }

	const string PRODUCT_PREFIX = "brakes.costume.";

	public int index;
	/// <summary>Short id; the store product id is GetId().</summary>
	public string id;
	public string label;
	public int set;
	public int driver;
	public bool premium;
	public CrashEffect.Effect specialAbility = CrashEffect.Effect.None;
	public ObjectTrail objectTrail = ObjectTrail.None;
	public int coins;
	public int bonusCoins;
	public string fbxName;
	public string animName;

	/// <summary>Store product id.</summary>
	public string GetId()
	{
		return PRODUCT_PREFIX + id;
	}

	public string GetCostumeID()
	{
		return id;
	}

	/// <summary>The vehicle whose bundledCostumeID names this costume; null when none does.</summary>
	public VehicleInfo bundledVehicle
	{
		get { return Array.Find(VehicleInfoSet.instance.data, v => v.bundledCostumeID == GetId()); }
	}

	public string GetAnimationPath()
	{
		return Global.ResourceRoot + "/Animations/" + animName;
	}

	/// <summary>0 when the costume has no coin price.</summary>
	public int GetCoinsCost()
	{
		return coins;
	}

	public bool GetCanPurchaseWithCoins()
	{
		return coins > 0;
	}
}
