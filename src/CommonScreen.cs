using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The overlay shared by the menus and the game: the coin count and the distance label.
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

	public void UpdateCoinDisplay()
	{
		coinLabel.text = GameData.GetTotalCoinCount().ToString();
	}
}
