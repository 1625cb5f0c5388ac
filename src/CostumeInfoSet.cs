using UnityEngine;
using System;

/// <summary>
/// The costumes, in index order (Resources/&lt;root&gt;/CostumeSet.json).
/// </summary>
public class CostumeInfoSet : ScriptableObject
{
	public CostumeItemInfo[] data;

	static CostumeInfoSet _instance;
	public static CostumeInfoSet instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
			return _instance;
		}
	}

	public CostumeItemInfo GetData(int index)
	{
		return data[index];
	}

	/// <summary>By store product id or short id; null for an unknown one.</summary>
	public CostumeItemInfo GetData(string id)
	{
		return Array.Find(data, c => c.GetId() == id || c.id == id);
	}

	/// <summary>By store product id; null for an unknown one.</summary>
	public CostumeItemInfo GetCostume(string productID)
	{
		return Array.Find(data, c => c.GetId() == productID);
	}

	/// <summary>By store product id or short id; -1 for an unknown one.</summary>
	public int GetIndex(string id)
	{
		CostumeItemInfo c = GetData(id);
		return c != null ? c.index : -1;
	}

	/// <summary>The costumes of a ThemeMapDatabase location, in index order.</summary>
	public CostumeItemInfo[] GetThemeLocationCostumes(int location)
	{
		return Array.FindAll(data, c => c.set == location);
	}
}
