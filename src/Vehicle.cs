using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's vehicle (or a ghost of a replay). Its power-ups, earned from ads or items, wait in
/// the ability manager for the next run.
/// </summary>
public class Vehicle : MonoBehaviour
{
	/// <summary>
	/// None is below zero; the others index arrays that follow this order.
	/// </summary>
	public enum Ability
	{
		None = -1,
		Money,
		Missiles,
		Shield,
		Armor,
		LMG
	}

	public class AbilityManager
	{
		public const int IAP_ITEM_DURATION = 30;

		// Granted between runs, so kept across the scene reload before the next run.
		static readonly Dictionary<Ability, int> pending = new Dictionary<Ability, int>();

		/// <summary>
		/// Seconds of each power-up in the current run.
		/// </summary>
		public readonly Dictionary<Ability, int> active = new Dictionary<Ability, int>();

		/// <summary>
		/// A rewarded ad gives the power-up for the given seconds in the next run.
		/// </summary>
		public void SetAdDuration(Ability ability, int seconds)
		{
			pending[ability] = seconds;
		}

		/// <summary>
		/// An item (bought or won) gives the power-up for IAP_ITEM_DURATION seconds in the next run.
		/// </summary>
		public void SetIAPItemDuration(Ability ability)
		{
			pending[ability] = IAP_ITEM_DURATION;
		}

		/// <summary>
		/// The power-up waits for the next run.
		/// </summary>
		public bool IsPending(Ability ability)
		{
			return pending.ContainsKey(ability);
		}

		/// <summary>
		/// The run starts: the waiting power-ups become active.
		/// </summary>
		public void Begin()
		{
			active.Clear();
			foreach (KeyValuePair<Ability, int> power in pending)
				active[power.Key] = power.Value;
			pending.Clear();
		}
	}

	public bool bGhost;
	[System.NonSerialized] public Rigidbody rBody;
	[System.NonSerialized] public AbilityManager abilityManager = new AbilityManager();

	void Awake()
	{
		rBody = GetComponent<Rigidbody>();
	}
}
