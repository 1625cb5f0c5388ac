using UnityEngine;
using System;

/// <summary>
/// The vehicles, in index order (Resources/&lt;root&gt;/VehicleSet.json).
/// </summary>
public class VehicleInfoSet : ScriptableObject
{
	public VehicleInfo[] data;

	static VehicleInfoSet _instance;
	public static VehicleInfoSet instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");
			return _instance;
		}
	}

	public VehicleInfo GetData(int index)
	{
		return data[index];
	}

	/// <summary>Null for an unknown id.</summary>
	public VehicleInfo GetData(string id)
	{
		return Array.Find(data, v => v.id == id);
	}

	/// <summary>-1 for an unknown id.</summary>
	public int GetIndex(string id)
	{
		VehicleInfo v = GetData(id);
		return v != null ? v.index : -1;
	}

	/// <summary>The vehicles of a ThemeMapDatabase location, in index order.</summary>
	public VehicleInfo[] GetThemeLocationVehicles(int location)
	{
		return Array.FindAll(data, v => v.set == location);
	}
}
