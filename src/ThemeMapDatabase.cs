using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The world map (Resources/&lt;root&gt;/ThemeMapDatabase.json): its locations in road order, each
/// with its theme and the total distance that unlocks it, followed by the seasonal locations that
/// stand in for one of them while their season is on (see Seasons). Distances are the save's
/// totals: travelled (everything driven) and applied (what the map has shown so far).
/// </summary>
public class ThemeMapDatabase : ScriptableObject
{
	[Serializable]
	public class MapLocation
	{
		public string name;
		public string tagline;
		[SerializeField] string themeName;
		public float unlockDistance;
		public string themePackID;
		/// <summary>A seasonal location's season; empty for a location of the map.</summary>
		public string season;
		/// <summary>The content index of the location a seasonal one stands in for.</summary>
		public int replaces;
		[SerializeField] string icon, photo, background;

		public Sprite iconSprite { get; private set; }
		public Sprite photoSprite { get; private set; }
		public Sprite backgroundSprite { get; private set; }

		BrakesThemeInfo _theme;
		public BrakesThemeInfo theme
		{
			get
			{
				if (_theme == null)
					_theme = ThemeInfoSet.instance.GetTheme(themeName);
				return _theme;
			}
		}

		/// <summary>
		/// Loads the icon, photo and background, counted in texturesLoading meanwhile, then calls
		/// back; at once when they are already loaded.
		/// </summary>
		public void LoadAssetsAsync(Action onLoaded)
		{
			if (iconSprite != null)
				onLoaded();
			else
				Global.instance.StartCoroutine(LoadAssets(onLoaded));
		}

		IEnumerator LoadAssets(Action onLoaded)
		{
			texturesLoading++;
			ResourceRequest iconReq = Resources.LoadAsync<Sprite>(icon);
			ResourceRequest photoReq = Resources.LoadAsync<Sprite>(photo);
			ResourceRequest backgroundReq = Resources.LoadAsync<Sprite>(background);
			yield return iconReq;
			yield return photoReq;
			yield return backgroundReq;
			iconSprite = iconReq.asset as Sprite;
			photoSprite = photoReq.asset as Sprite;
			backgroundSprite = backgroundReq.asset as Sprite;
			texturesLoading--;
			onLoaded();
		}
	}

	/// <summary>Location images still loading.</summary>
	public static int texturesLoading;

	public MapLocation[] content;

	MapLocation[] validLocations;

	static ThemeMapDatabase _instance;
	public static ThemeMapDatabase instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<ThemeMapDatabase>(Global.ResourceRoot + "/ThemeMapDatabase");
			return _instance;
		}
	}

	/// <summary>The locations of the map, without the seasonal ones.</summary>
	public MapLocation[] GetAllValidLocations()
	{
		if (validLocations == null)
			validLocations = Array.FindAll(content, l => string.IsNullOrEmpty(l.season));
		return validLocations;
	}

	public int GetFinalLevelIndex()
	{
		return GetAllValidLocations().Length - 1;
	}

	/// <summary>The unlock distance of the last location: the map's end.</summary>
	public float GetFurthestDistance()
	{
		return GetAllValidLocations()[GetFinalLevelIndex()].unlockDistance;
	}

	/// <summary>
	/// Distance from the travelled total to the next location it has not reached; infinity when
	/// it has reached them all.
	/// </summary>
	public float GetDistanceToNextTheme()
	{
		float travelled = GameData.GetTravelledDistanceTotal();
		MapLocation next = Array.Find(GetAllValidLocations(), l => l.unlockDistance > travelled);
		return next != null ? next.unlockDistance - travelled : float.PositiveInfinity;
	}

	/// <summary>A location reached by the travelled total that the map has not shown yet.</summary>
	public bool ThemeUnlockReady()
	{
		float applied = GameData.GetAppliedDistanceTotal();
		float travelled = GameData.GetTravelledDistanceTotal();
		return Array.Exists(GetAllValidLocations(), l => l.unlockDistance > applied && l.unlockDistance <= travelled);
	}

	public static bool IsMapCompleteAtDistance(float distance)
	{
		return distance >= instance.GetFurthestDistance();
	}

	/// <summary>
	/// The map has shown everything up to the travelled total: the milestones passed since the
	/// applied total give their coins and power-ups or unlock their vehicle or costume, the first
	/// vehicle and costume of each location reached are unlocked, and the applied total becomes the
	/// travelled total, so each reward lands once (the map's popups only show them); the coin
	/// counter shows the new count.
	/// </summary>
	public static void ApplyDistanceUpdate()
	{
		float applied = GameData.GetAppliedDistanceTotal();
		float travelled = GameData.GetTravelledDistanceTotal();

		foreach (MapMilestone m in MapMilestoneInfoSet.instance.data)
		{
			if (m.unlockDistance <= applied || m.unlockDistance > travelled)
				continue;
			if (m.type == MapMilestone.Type.Vehicle)
				GameData.SetVehicleUnlocked(VehicleInfoSet.instance.GetIndex(m.value));
			else if (m.type == MapMilestone.Type.Costume)
				GameData.SetCostumeUnlocked(CostumeInfoSet.instance.GetIndex(m.value));
			else
				GameData.AddMilestoneReward(m.type, int.Parse(m.value));
		}

		MapLocation[] content = instance.content;
		for (int i = 0; i < content.Length; i++)
		{
			if (!string.IsNullOrEmpty(content[i].season) || content[i].unlockDistance <= applied || content[i].unlockDistance > travelled)
				continue;
			GameData.SetVehicleUnlocked(VehicleInfoSet.instance.GetThemeLocationVehicles(i)[0].index);
			GameData.SetCostumeUnlocked(CostumeInfoSet.instance.GetThemeLocationCostumes(i)[0].index);
		}

		GameData.SetAppliedDistanceTotal(travelled);
		GameData.Save();
		CommonScreen.instance.UpdateCoinDisplay();
	}
}
