using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize the game-over banner counts toward: opened with PRIZE_COST coins or more, it spends
/// them on an eligible car or costume chosen at random, unlocks and saves it, and names it. With
/// fewer coins it says how many are still needed.
/// </summary>
public class PrizeScreen : HUDScreen
{
	const int PRIZE_COST = 200;

	protected override void OnEnable()
	{
		base.OnEnable();
		Text label = transform.Get<Text>("Prize");
		int coins = GameData.GetTotalCoinCount();
		VehicleInfo[] cars = GameData.GetEligiblePrizeCars();
		CostumeItemInfo[] costumes = GameData.GetEligiblePrizeCostumes();
		label.text = string.Empty;
		if (coins < PRIZE_COST)
		{
			label.text = Translation.Format("gameoverscreen.tillnextprize", PRIZE_COST - coins);
			return;
		}
		if (cars.Length + costumes.Length == 0)
			return;

		int pick = Random.Range(0, cars.Length + costumes.Length);
		GameData.SpendCoinsOnProduct(PRIZE_COST);
		if (pick < cars.Length)
		{
			GameData.SetVehicleUnlocked(cars[pick].index);
			label.text = cars[pick].label;
		}
		else
		{
			GameData.SetCostumeUnlocked(costumes[pick - cars.Length].index);
			label.text = costumes[pick - cars.Length].label;
		}
		GameData.Save();
		CommonScreen.instance.UpdateCoinDisplay();
	}
}
