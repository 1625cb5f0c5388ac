using UnityEngine;

/// <summary>
/// What the seasons do in this game: a season's vehicles (VehicleInfo.season) are given to the
/// player while it is on, and a seasonal map location stands in for the location it replaces.
/// </summary>
public static class Seasons
{
	public static void Init()
	{
		SeasonsBase.Update();

		bool unlocked = false;
		foreach (VehicleInfo vehicle in VehicleInfoSet.instance.data)
		{
			if (!string.IsNullOrEmpty(vehicle.season) && SeasonsBase.Get(vehicle.season).active && !GameData.GetVehicleAvailable(vehicle.index))
			{
				GameData.SetVehicleUnlocked(vehicle.index);
				unlocked = true;
			}
		}
		if (unlocked)
			GameData.Save();
	}

	/// <summary>The seasonal location standing in for this one while its season is on; else the location itself.</summary>
	public static ThemeMapDatabase.MapLocation ApplyThemeHijack(ThemeMapDatabase.MapLocation location)
	{
		ThemeMapDatabase.MapLocation[] content = ThemeMapDatabase.instance.content;
		foreach (ThemeMapDatabase.MapLocation seasonal in content)
		{
			if (!string.IsNullOrEmpty(seasonal.season) && content[seasonal.replaces] == location && SeasonsBase.Get(seasonal.season).active)
				return seasonal;
		}
		return location;
	}

	/// <summary>The location a seasonal one stands in for; any other location itself.</summary>
	public static ThemeMapDatabase.MapLocation ReverseThemeHijack(ThemeMapDatabase.MapLocation location)
	{
		return string.IsNullOrEmpty(location.season) ? location : ThemeMapDatabase.instance.content[location.replaces];
	}
}
