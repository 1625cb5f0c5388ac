using UnityEngine;

/// <summary>
/// Install attribution. The attribution SDK behind it is a plain stand-in: the keys are kept and the
/// setup is logged, nothing is sent.
/// </summary>
public static class DraranorAppsFlyer
{
	public static string devKey;
	public static string appleAppId;
	public static string androidPackage;

	public static void Setup(string devKey, string appleAppId, string androidPackage)
	{
		DraranorAppsFlyer.devKey = devKey;
		DraranorAppsFlyer.appleAppId = appleAppId;
		DraranorAppsFlyer.androidPackage = androidPackage;
		Debug.Log("DraranorAppsFlyer.Setup " + androidPackage);
	}
}
