using UnityEngine;

/// <summary>
/// The in-app purchase shop screen.
/// </summary>
public class IAPShopScreen : MonoBehaviour
{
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
