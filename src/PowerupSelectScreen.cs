using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The power-up selection screen. Its own UI is not in this project; the menus show the player's
/// power-ups through ActivePowerupDisplay.
/// </summary>
public class PowerupSelectScreen : MonoBehaviour
{
	/// <summary>
	/// The power-up strip beside a Play or Restart button: Empty when the player holds none, else
	/// Add and one icon with its count per power-up held.
	/// </summary>
	public class ActivePowerupDisplay
	{
		GameObject emptyObj, addObj;
		GameObject[] icons;
		Text[] counts;

		/// <summary>
		/// root holds Empty, Add and Powerups with Armor, Shield, LMG and Missiles, each with a
		/// Count text.
		/// </summary>
		public ActivePowerupDisplay(Transform root)
		{
			emptyObj = root.Find("Empty").gameObject;
			addObj = root.Find("Add").gameObject;
			icons = root.Find("Powerups").gameObject.GetChildren();
			counts = new Text[icons.Length];
			for (int i = 0; i < icons.Length; i++)
				counts[i] = icons[i].Get<Text>("Count");
		}

		public void Refresh()
		{
			int[] held = { GameData.GetTotalArmorCount(), GameData.GetTotalShieldCount(), GameData.GetTotalLMGCount(), GameData.GetTotalRocketCount() };
			int total = 0;
			for (int i = 0; i < icons.Length; i++)
			{
				icons[i].SetActive(held[i] > 0);
				counts[i].text = held[i].ToString();
				total += held[i];
			}
			emptyObj.SetActive(total == 0);
			addObj.SetActive(total > 0);
		}
	}
}
