using UnityEngine;
using System;

/// <summary>
/// The drivers a costume can belong to (Resources/&lt;root&gt;/DriverSet.json); a costume's driver
/// indexes data.
/// </summary>
public class DriverInfoSet : ScriptableObject
{
	[Serializable]
	public class DriverInfo
	{
		/// <summary>Also the folder of the driver's costume models in the bundles.</summary>
		public string driverFirstName;
	}

	public DriverInfo[] data;

	static DriverInfoSet _instance;
	public static DriverInfoSet instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<DriverInfoSet>(Global.ResourceRoot + "/DriverSet");
			return _instance;
		}
	}
}
