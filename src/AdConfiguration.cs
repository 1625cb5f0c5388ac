/*
 * Holds ad settings as static fields and updates them from Unity RemoteSettings. Setup subscribes
 * to RemoteSettings.Updated and also reads once right away, so the fields are filled before any
 * update event arrives.
 */
using UnityEngine;

public class AdConfiguration

{
	public static void Refresh()
	{
	}
	
	public static void Setup()
	{
		RemoteSettings.Updated += HandleRemoteUpdate;
		HandleRemoteUpdate ();
	}
	                             
	private static void HandleRemoteUpdate()
	{
		// Each read passes the field's current value as the default, so a key missing from the
		// remote data keeps the last value. The starting values come from the initializers below:
		// banners, interstitials and the network flag start true, and the counts start at 0.
		banners = RemoteSettings.GetBool ("ads-banners", banners);
		interstitials = RemoteSettings.GetBool ("ads-interstitials", interstitials);
		minimumGames = RemoteSettings.GetInt ("ads-minimum_games", minimumGames);
		maximumGames = RemoteSettings.GetInt ("ads-maximum_games", maximumGames);
		maximumGamesFirstTime = RemoteSettings.GetInt ("ads-maximum_games_first_time", maximumGamesFirstTime);
		minimumSeconds = RemoteSettings.GetInt ("ads-minimum_seconds", minimumSeconds);
		maximumSeconds = RemoteSettings.GetInt ("ads-maximum_seconds", maximumSeconds);
		maximumSecondsFirstTime = RemoteSettings.GetInt ("ads-maximum_seconds_first_time", maximumSecondsFirstTime);
		russianAdNetworkAllowed = RemoteSettings.GetBool ("ads-russian_ad_network_allowed", russianAdNetworkAllowed);
	}
	
	public static bool banners = true;
	public static bool interstitials = true;
	public static int minimumGames;
	public static int maximumGames;
	public static int maximumGamesFirstTime;
	public static int minimumSeconds;
	public static int maximumSeconds;
	public static int maximumSecondsFirstTime;
	public static bool russianAdNetworkAllowed = true;
}
