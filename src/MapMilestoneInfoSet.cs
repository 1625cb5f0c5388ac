using UnityEngine;
using System;

/// <summary>
/// The map's milestones, in order of unlock distance (Resources/&lt;root&gt;/MilestoneSet.json). Distances
/// are the save's totals, as in ThemeMapDatabase.
/// </summary>
public class MapMilestoneInfoSet : ScriptableObject
{
	public MapMilestone[] data;

	static MapMilestoneInfoSet _instance;
	public static MapMilestoneInfoSet instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<MapMilestoneInfoSet>(Global.ResourceRoot + "/MilestoneSet");
			return _instance;
		}
	}

	/// <summary>Milestones from min (included) to max (excluded).</summary>
	public MapMilestone[] GetMilestonesInRange(float min, float max)
	{
		return Array.FindAll(data, m => m.unlockDistance >= min && m.unlockDistance < max);
	}

	/// <summary>The first milestone past the distance; null when none is left.</summary>
	public MapMilestone GetNextMilestone(float distance)
	{
		return Array.Find(data, m => m.unlockDistance > distance);
	}

	/// <summary>
	/// Distance from the travelled total to the next milestone; infinity when none is left.
	/// </summary>
	public float GetDistanceToNextMilestone()
	{
		float travelled = GameData.GetTravelledDistanceTotal();
		MapMilestone next = GetNextMilestone(travelled);
		return next != null ? next.unlockDistance - travelled : float.PositiveInfinity;
	}

	/// <summary>A milestone reached by the travelled total that the map has not shown yet.</summary>
	public bool MileStoneUnlockReady()
	{
		float applied = GameData.GetAppliedDistanceTotal();
		float travelled = GameData.GetTravelledDistanceTotal();
		return Array.Exists(data, m => m.unlockDistance > applied && m.unlockDistance <= travelled);
	}
}
