using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's cloud configuration: the replay and messages servers' addresses and the lowest app
/// version the servers still serve. It is read from Resources/&lt;root&gt;/CloudConfig (the cloud service
/// is a plain stand-in); the environment variables REPLAY_SERVER_URL and MESSAGES_SERVER_URL override
/// the servers' addresses.
/// </summary>
public static class CloudConfig
{
	static Dictionary<string, object> config;

	static Dictionary<string, object> Config
	{
		get
		{
			if (config == null)
			{
				TextAsset file = Resources.Load<TextAsset>(Global.ResourceRoot + "/CloudConfig");
				config = (file != null ? MiniJSON.Json.Deserialize(file.text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
			}
			return config;
		}
	}

	static string GetString(string key)
	{
		object value;
		return Config.TryGetValue(key, out value) ? value as string : null;
	}

	/// <summary>
	/// A server's address from the environment variable, else from the config key; null when neither has one.
	/// </summary>
	static string GetServer(string variable, string key)
	{
		string url = Environment.GetEnvironmentVariable(variable);
		if (string.IsNullOrEmpty(url))
			url = GetString(key);
		return string.IsNullOrEmpty(url) ? null : url.TrimEnd('/');
	}

	static string ReplayServer { get { return GetServer("REPLAY_SERVER_URL", "replayServer"); } }

	/// <summary>The messages server's address, or null.</summary>
	public static string MessagesServer { get { return GetServer("MESSAGES_SERVER_URL", "messagesServer"); } }

	/// <summary>
	/// Replays can be submitted when a replay server is configured.
	/// </summary>
	public static void GetReplaySubmitAvailable(Action<bool> callback)
	{
		callback(ReplayServer != null);
	}

	/// <summary>
	/// The address of the server's init request for a replay of that many bytes and that MD5 hash;
	/// null when no server is configured.
	/// </summary>
	public static void GetReplaySubmitUri(int length, byte[] md5, Action<string> callback)
	{
		string server = ReplayServer;
		if (server == null)
		{
			callback(null);
			return;
		}
		callback(string.Format("{0}/replay/init?length={1}&md5={2}&version={3}", server, length,
			BitConverter.ToString(md5).Replace("-", "").ToLowerInvariant(), Uri.EscapeDataString(Application.version)));
	}

	/// <summary>
	/// The address of a shared replay by its id, as the server shares it; null when no server is configured.
	/// </summary>
	public static string GetReplayUri(string id)
	{
		string server = ReplayServer;
		return server == null ? null : server + "/r/" + Uri.EscapeDataString(id);
	}

	/// <summary>
	/// An update is required when the app's version is below the configured minimum version.
	/// </summary>
	public static void CheckUpdateRequired(Action<bool> callback)
	{
		Version minimum, current;
		string min = GetString("minimumVersion");
		callback(min != null && Version.TryParse(min, out minimum) && Version.TryParse(Application.version, out current) && current < minimum);
	}
}
