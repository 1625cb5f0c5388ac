using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's switches from remote settings. The remote settings service is the engine's plain
/// stand-in (it holds what a test sets); the defaults here hold until it answers with a value.
/// </summary>
public static class CloudSettings
{
	// How often the remote values are fetched again, in seconds of real time.
	const float REFRESH_INTERVAL = 300f;

	static readonly Dictionary<string, bool> booleans = new Dictionary<string, bool>
	{
		{ "revives", true },
	};

	static float nextRefresh;

	public static void Setup()
	{
		RemoteSettings.Updated += HandleRemoteUpdate;
		HandleRemoteUpdate();
		nextRefresh = Time.realtimeSinceStartup + REFRESH_INTERVAL;
	}

	/// <summary>
	/// Called every frame; fetches the remote values again once the interval has passed.
	/// </summary>
	public static void Refresh()
	{
		if (Time.realtimeSinceStartup < nextRefresh)
			return;
		nextRefresh = Time.realtimeSinceStartup + REFRESH_INTERVAL;
		RemoteSettings.ForceUpdate();
	}

	public static bool GetBoolean(string key)
	{
		bool value;
		return booleans.TryGetValue(key, out value) && value;
	}

	// A key missing from the remote values keeps the value it had.
	static void HandleRemoteUpdate()
	{
		foreach (string key in new List<string>(booleans.Keys))
			booleans[key] = RemoteSettings.GetBool(key, booleans[key]);
	}
}
