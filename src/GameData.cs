using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The player's progress: coins, distances, owned and equipped items, the vehicle trial, power-ups,
/// presents and purchases, saved as JSON under Application.persistentDataPath. A run's outcome
/// (travelledDistance, thrownDistance, coinsCollected) is set by whoever plays the run and applied
/// to the save by ApplySessionStats.
/// </summary>
public static class GameData
{
	const string FILE_NAME = "savegame.json";
	const int TRIAL_RUNS = 3;
	const int RUNS_BETWEEN_TRIAL_OFFERS = 5;
	const string REMOVE_ADS_PRODUCT = "brakes.removeads";
	static readonly TimeSpan PRESENT_INTERVAL = TimeSpan.FromHours(6);
	static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

	// The current run's outcome; not saved. Setting it opens the run's session, which
	// ApplySessionStats adds to the save once; the outcome stays readable until the next run sets it.
	public static float travelledDistance { get { return travelled; } set { travelled = value; sessionOpen = true; } }
	public static float thrownDistance { get { return thrown; } set { thrown = value; sessionOpen = true; } }
	public static int coinsCollected { get { return coinsInRun; } set { coinsInRun = value; sessionOpen = true; } }
	static float travelled, thrown;
	static int coinsInRun;
	static bool sessionOpen;

	class SaveData
	{
		public int coins;
		public float bestDistance;
		public float totalDistance;
		public float appliedDistance;
		public float totalThrownDistance;
		public int runs;
		public int totalCoinsCollected;
		public int vehicle;
		public List<int> vehicles = new List<int> { 0 };
		public int driver;
		public List<int> driverCostumes = new List<int>();	// equipped costume per driver
		public List<int> costumes = new List<int>();
		public int trialVehicle = -1;
		public int trialRunsRemaining;
		public int runsSinceTrialOffer;
		public int armor, shield, lmg, rockets;
		public long lastPresentTicks;					// UTC ticks; 0 means a present is due
		public bool paidToRemoveAds;
		public bool purchasedAnything;
	}

	static SaveData save;
	static SaveData data { get { if (save == null) Load(); return save; } }

	static string SavePath { get { return Path.Combine(Application.persistentDataPath, FILE_NAME); } }

#region Save
	/// <summary>
	/// Reads the save, falling back to the backup copy when the save can't be read; a first run
	/// makes a new one.
	/// </summary>
	public static void Load()
	{
		save = Read(SavePath) ?? Read(SavePath + ".bak") ?? NewSave();

		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
	}

	static SaveData Read(string path)
	{
		if (!File.Exists(path))
			return null;
		try
		{
			return JsonSerializer.Deserialize<SaveData>(File.ReadAllText(path), jsonOptions);
		}
		catch (JsonException e)
		{
			Debug.LogWarning("GameData: unreadable save " + path + ": " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Vehicle 0 and the first costume of each driver are owned and equipped.
	/// </summary>
	static SaveData NewSave()
	{
		SaveData d = new SaveData();
		foreach (CostumeItemInfo costume in CostumeInfoSet.instance.data)
		{
			while (d.driverCostumes.Count <= costume.driver)
				d.driverCostumes.Add(-1);
			if (d.driverCostumes[costume.driver] < 0)
			{
				d.driverCostumes[costume.driver] = costume.index;
				d.costumes.Add(costume.index);
			}
		}
		return d;
	}

	/// <summary>
	/// Writes the save; with backup the previous save is kept beside it first.
	/// </summary>
	public static void Save(bool backup = true)
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		if (backup && File.Exists(SavePath))
			File.Copy(SavePath, SavePath + ".bak", true);
		File.WriteAllText(SavePath, JsonSerializer.Serialize(data, jsonOptions));
	}

	/// <summary>
	/// Any purchase the store completes is remembered; a vehicle or costume bought is unlocked, the
	/// remove-ads product stops ads.
	/// </summary>
	static void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
	{
		if (state != StoreManager.SKPaymentTransactionState.Purchased)
			return;
		data.purchasedAnything = true;
		if (productIdentifier == REMOVE_ADS_PRODUCT)
			data.paidToRemoveAds = true;
		Grant(productIdentifier);
		Save();
	}

	/// <summary>
	/// Gives what a bought product holds: a vehicle, a costume, a pack's contents, or a shop item's
	/// power-ups (a mega pack gives each kind) or distance.
	/// </summary>
	static void Grant(string id)
	{
		int vehicle = VehicleInfoSet.instance.GetIndex(id);
		if (vehicle >= 0)
			SetVehicleUnlocked(vehicle);
		CostumeItemInfo costume = CostumeInfoSet.instance.GetCostume(id);
		if (costume != null)
			SetCostumeUnlocked(costume.index);
		PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(id);
		if (pack != null)
			foreach (string content in pack.productIDs)
				Grant(content);
		ShopItemDataSet.ShopItem item = Array.Find(ShopItemDataSet.instance.data, i => i.ID == id);
		if (item == null)
			return;
		if (id.StartsWith("fb.distance."))
			AddDistanceFromAds(item.amount);
		bool mega = id.StartsWith("fb.multipickup.");
		if (mega || id.StartsWith("fb.armor.")) data.armor += item.amount;
		if (mega || id.StartsWith("fb.shield.")) data.shield += item.amount;
		if (mega || id.StartsWith("fb.mguns.")) data.lmg += item.amount;
		if (mega || id.StartsWith("fb.rockets.")) data.rockets += item.amount;
	}
#endregion

#region Session
	/// <summary>
	/// Adds the run's outcome to the totals, the best distance, the trial's runs and the missions'
	/// stats, once: a game-over screen shown again adds nothing.
	/// </summary>
	public static void ApplySessionStats()
	{
		if (!sessionOpen)
			return;
		sessionOpen = false;
		SaveData d = data;
		d.runs++;
		d.coins += coinsCollected;
		d.totalCoinsCollected += coinsCollected;
		d.totalDistance += travelledDistance;
		d.totalThrownDistance += thrownDistance;
		if (travelledDistance > d.bestDistance)
			d.bestDistance = travelledDistance;

		if (IsTrial())
		{
			if (d.vehicle == d.trialVehicle)
				d.trialRunsRemaining--;
		}
		else if (d.trialVehicle < 0)
		{
			d.runsSinceTrialOffer++;
		}

		BrakesMissions.AddStat("runs");
		BrakesMissions.AddStat("distance", (long)travelledDistance);
	}

	/// <summary>
	/// Closes the run's session, applied or not (a ghost run's is dropped); the outcome stays for the
	/// game-over screen's labels and a later leaderboard report.
	/// </summary>
	public static void ResetSessionStats()
	{
		sessionOpen = false;
	}

	/// <summary>
	/// The revived run goes on from the distance reached; its stats are applied when it ends.
	/// </summary>
	public static void Revive(float distance)
	{
		travelledDistance = distance;
		thrownDistance = 0f;
	}

	public static void ApplyAchievements()
	{
		SaveData d = data;
		Achievements.SetProgress("best_1000", (int)d.bestDistance, 1000);
		Achievements.SetProgress("best_5000", (int)d.bestDistance, 5000);
		Achievements.SetProgress("total_10000", (int)d.totalDistance, 10000);
		Achievements.SetProgress("runs_25", d.runs, 25);
		Achievements.SetProgress("coins_1000", d.totalCoinsCollected, 1000);
		Achievements.SetProgress("vehicles_5", d.vehicles.Count, 5);
		Achievements.ReportAll();
	}

	public static string[] GetStatsForTicker()
	{
		SaveData d = data;
		return new string[] {
			Translation.Format("stats.best", d.bestDistance.ToString("F0")),
			Translation.Format("stats.total", d.totalDistance.ToString("F0")),
			Translation.Format("stats.runs", d.runs),
			Translation.Format("stats.coins", d.totalCoinsCollected)
		};
	}
#endregion

#region Distances
	public static float GetTravelledDistanceMax() { return data.bestDistance; }
	public static float GetTravelledDistanceTotal() { return data.totalDistance; }

	/// <summary>
	/// The part of the total travelled distance that the world map has already shown.
	/// </summary>
	public static float GetAppliedDistanceTotal() { return data.appliedDistance; }
	public static void SetAppliedDistanceTotal(float distance) { data.appliedDistance = distance; }

	public static void AddDistanceFromAds(float distance)
	{
		data.totalDistance += distance;
	}
#endregion

#region Coins
	public static int GetTotalCoinCount() { return data.coins; }

	public static void AddCoinsByAd(int coins) { data.coins += coins; }
	public static void AddCoinsByCoinsForCars(int coins) { data.coins += coins; }
	public static void AddCoinsByMission(int coins) { data.coins += coins; }

	/// <summary>
	/// A present's coins, saved at once; the next present is due PRESENT_INTERVAL later.
	/// </summary>
	public static void AddPresentCoins(int coins)
	{
		data.coins += coins;
		data.lastPresentTicks = DateTime.UtcNow.Ticks;
		Save();
	}

	public static void SpendCoinsOnProduct(int coins) { data.coins -= coins; }
	public static void SpendCoinsOnRevive(int coins) { data.coins -= coins; }

	public static TimeSpan TimeToNextPresent()
	{
		TimeSpan left = new DateTime(data.lastPresentTicks, DateTimeKind.Utc) + PRESENT_INTERVAL - DateTime.UtcNow;
		return left > TimeSpan.Zero ? left : TimeSpan.Zero;
	}
#endregion

#region Vehicles, drivers and costumes
	/// <summary>
	/// Owned; the vehicle of a trial is driven but not owned.
	/// </summary>
	public static bool GetVehicleAvailable(int index)
	{
		return data.vehicles.Contains(index);
	}

	/// <summary>
	/// The costume that comes with the vehicle is unlocked with it.
	/// </summary>
	public static void SetVehicleUnlocked(int index)
	{
		if (!data.vehicles.Contains(index))
			data.vehicles.Add(index);
		CostumeItemInfo costume = VehicleInfoSet.instance.data[index].bundledCostume;
		if (costume != null)
			SetCostumeUnlocked(costume.index);
	}

	public static int GetVehicle() { return data.vehicle; }
	public static void SetVehicle(int index) { data.vehicle = index; }

	public static int GetDriver() { return data.driver; }
	public static void SetDriver(int driver) { data.driver = driver; }

	public static int GetCostume(int driver)
	{
		return driver < data.driverCostumes.Count ? data.driverCostumes[driver] : -1;
	}

	public static void SetCostume(int driver, int index)
	{
		while (data.driverCostumes.Count <= driver)
			data.driverCostumes.Add(-1);
		data.driverCostumes[driver] = index;
	}

	public static bool GetCostumeAvailable(int index) { return data.costumes.Contains(index); }

	public static void SetCostumeUnlocked(int index)
	{
		if (!data.costumes.Contains(index))
			data.costumes.Add(index);
	}

	/// <summary>
	/// Prizes are items not owned that could be bought with coins; special vehicles and costumes
	/// that come with a vehicle are not given as prizes.
	/// </summary>
	public static VehicleInfo[] GetEligiblePrizeCars()
	{
		return Array.FindAll(VehicleInfoSet.instance.data, v => !GetVehicleAvailable(v.index) && !v.special && v.GetCanPurchaseWithCoins());
	}

	public static CostumeItemInfo[] GetEligiblePrizeCostumes()
	{
		return Array.FindAll(CostumeInfoSet.instance.data, c => !GetCostumeAvailable(c.index) && c.bundledVehicle == null && c.GetCanPurchaseWithCoins());
	}
#endregion

#region Trial
	/// <summary>
	/// A trial is offered once RUNS_BETWEEN_TRIAL_OFFERS runs have ended since the last trial or
	/// offer, and never while a trial is set.
	/// </summary>
	public static bool IsTrialAvailable()
	{
		return data.trialVehicle < 0 && data.runsSinceTrialOffer >= RUNS_BETWEEN_TRIAL_OFFERS;
	}

	/// <summary>
	/// Equips the vehicle for TRIAL_RUNS runs.
	/// </summary>
	public static void ActivateTrial(int index)
	{
		data.trialVehicle = index;
		data.trialRunsRemaining = TRIAL_RUNS;
		data.runsSinceTrialOffer = 0;
		data.vehicle = index;
	}

	public static void RejectTrial()
	{
		data.runsSinceTrialOffer = 0;
	}

	/// <summary>
	/// A trial with runs left.
	/// </summary>
	public static bool IsTrial()
	{
		return data.trialVehicle >= 0 && data.trialRunsRemaining > 0;
	}

	/// <summary>
	/// A trial whose runs are used up and that has not been cleared yet.
	/// </summary>
	public static bool IsTrialComplete()
	{
		return data.trialVehicle >= 0 && data.trialRunsRemaining <= 0;
	}

	public static int GetTrialVehicle() { return data.trialVehicle; }
	public static int GetTrialRunsRemaining() { return data.trialRunsRemaining; }

	/// <summary>
	/// Ends the trial; the caller equips the vehicle it wants.
	/// </summary>
	public static void CancelTrial()
	{
		if (data.trialVehicle < 0)
			return;
		data.trialVehicle = -1;
		data.trialRunsRemaining = 0;
		data.runsSinceTrialOffer = 0;
	}

	/// <summary>
	/// Ends a finished trial; a trial vehicle still equipped and not bought gives way to vehicle 0.
	/// </summary>
	public static void ClearTrialVehicle()
	{
		int trial = data.trialVehicle;
		CancelTrial();
		if (trial >= 0 && data.vehicle == trial && !GetVehicleAvailable(trial))
			data.vehicle = 0;
	}
#endregion

#region Power-ups and purchases
	public static int GetTotalArmorCount() { return data.armor; }
	public static int GetTotalShieldCount() { return data.shield; }
	public static int GetTotalLMGCount() { return data.lmg; }
	public static int GetTotalRocketCount() { return data.rockets; }

	/// <summary>
	/// A world map milestone's reward: amount coins, or amount of a power-up.
	/// </summary>
	public static void AddMilestoneReward(MapMilestone.Type type, int amount)
	{
		switch (type)
		{
			case MapMilestone.Type.Coins: data.coins += amount; break;
			case MapMilestone.Type.Armor: data.armor += amount; break;
			case MapMilestone.Type.Shields: data.shield += amount; break;
			case MapMilestone.Type.LMG: data.lmg += amount; break;
			case MapMilestone.Type.Rockets: data.rockets += amount; break;
		}
	}

	/// <summary>
	/// One power-up of the kind is taken into a run.
	/// </summary>
	public static void UsePowerup(Vehicle.Ability ability)
	{
		switch (ability)
		{
			case Vehicle.Ability.Armor: data.armor--; break;
			case Vehicle.Ability.Shield: data.shield--; break;
			case Vehicle.Ability.LMG: data.lmg--; break;
			case Vehicle.Ability.Missiles: data.rockets--; break;
		}
	}

	public static bool HasPaidToRemoveAds() { return data.paidToRemoveAds; }
	public static bool HasInAppPurchasedAnything() { return data.purchasedAnything; }
#endregion
}
