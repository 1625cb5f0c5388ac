using UnityEngine;

/// <summary>
/// The banner ad's settings. The ad network behind it is a plain stand-in: no banner ever loads.
/// </summary>
public static class BannerAd
{
	/// <summary>
	/// The ad unit the banner asks the network for; empty means no banner unit.
	/// </summary>
	public static string admobBannerAdUnit = string.Empty;
}
