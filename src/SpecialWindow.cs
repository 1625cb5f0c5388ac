/*
 * Shows the child icon matching the static selectedAbility and hides the others. Update polls that
 * shared static and refreshes only when it differs from the last value shown.
 */
using UnityEngine;

public class SpecialWindow : MonoBehaviour 
{
	public static Vehicle.Ability selectedAbility = Vehicle.Ability.None;

	private Vehicle.Ability lastAbility;

	private GameObject money;
	private GameObject missiles;
	private GameObject shield;
	private GameObject lmg;
	private GameObject armor;

	void Awake()
	{
		money 	= transform.Find("Money").gameObject;
		missiles = transform.Find("Missiles").gameObject;
		shield 	= transform.Find("Shield").gameObject;
		lmg 	= transform.Find("LMG").gameObject;
		armor 	= transform.Find("Armor").gameObject;
	}

	void OnEnable()
	{
		Refresh();
	}

	/// <summary>
	/// Hides all five icons first, so None leaves every icon hidden.
	/// </summary>
	void Refresh()
	{
		money.SetActive(false);
		missiles.SetActive(false);
		shield.SetActive(false);
		lmg.SetActive(false);
		armor.SetActive(false);

		switch(selectedAbility)
		{
			case Vehicle.Ability.None:
				break;
			case Vehicle.Ability.Money:
				money.SetActive(true);
				break;
			case Vehicle.Ability.Missiles:
				missiles.SetActive(true);
				break;
			case Vehicle.Ability.Shield:
				shield.SetActive(true);
				break;
			case Vehicle.Ability.LMG:
				lmg.SetActive(true);
				break;
			case Vehicle.Ability.Armor:
				armor.SetActive(true);
				break;
		}

		lastAbility = selectedAbility;
	}

	void Update()
	{
		if(selectedAbility != lastAbility)
			Refresh();
	}
}
