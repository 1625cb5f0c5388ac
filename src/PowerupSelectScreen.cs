using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The power-up selection screen: a button per power-up with the count held. Tapping one that is
/// held and not yet taken uses one of it (saved) and gives it to the next run.
/// </summary>
public class PowerupSelectScreen : HUDScreen
{
	/// <summary>
	/// The power-ups in the order of the screen's buttons and the strip's icons.
	/// </summary>
	static readonly Vehicle.Ability[] powerups = { Vehicle.Ability.Armor, Vehicle.Ability.Shield, Vehicle.Ability.LMG, Vehicle.Ability.Missiles };

	static int[] Held()
	{
		return new int[] { GameData.GetTotalArmorCount(), GameData.GetTotalShieldCount(), GameData.GetTotalLMGCount(), GameData.GetTotalRocketCount() };
	}

	protected override void Awake()
	{
		base.Awake();
		foreach (Vehicle.Ability powerup in powerups)
			transform.Get<Button>(powerup.ToString()).Set(() => Take(powerup));
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Refresh();
	}

	void Refresh()
	{
		int[] held = Held();
		for (int i = 0; i < powerups.Length; i++)
		{
			Button button = transform.Get<Button>(powerups[i].ToString());
			button.interactable = held[i] > 0 && !GameManager.instance.playerVehicle.abilityManager.IsPending(powerups[i]);
			button.Get<Text>("Count").text = held[i].ToString();
		}
	}

	void Take(Vehicle.Ability powerup)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		GameData.UsePowerup(powerup);
		GameData.Save();
		GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(powerup);
		Refresh();
	}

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
			int[] held = Held();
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
