using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The overlay shared by the menus and the game: the coin count and the distance label, which shows
/// the run's distance in whole metres while a run of the player's is on.
/// </summary>
public class CommonScreen : MonoBehaviour
{
	public static CommonScreen instance;

	public Text distanceLabel;
	public Text coinLabel;

	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		UpdateCoinDisplay();
	}

	void Update()
	{
		if (GameManager.gameStarted && !GameManager.gameOver && !BrakesReplayManager.PlayingReplay())
			distanceLabel.text = GameData.travelledDistance.ToString("F0");
	}

	public void UpdateCoinDisplay()
	{
		coinLabel.text = GameData.GetTotalCoinCount().ToString();
	}
}
