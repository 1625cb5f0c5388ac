using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Links that open the game, &lt;protocol&gt;://&lt;type&gt;/&lt;path&gt;?&lt;key=value&amp;...&gt;: each
/// is queued when the app resumes with it and later handed to the handler registered for its type
/// as (path, args).
/// </summary>
public static class DeepLinks
{
	public static string deeplinkProtocol;

	static readonly Dictionary<string, Action<string, Dictionary<string, object>>> handlers = new Dictionary<string, Action<string, Dictionary<string, object>>>();
	static readonly List<string> pending = new List<string>();

	public static void RegisterDeeplinkHandler(string type, Action<string, Dictionary<string, object>> handler)
	{
		handlers[type] = handler;
	}

	/// <summary>
	/// Reads the link of the activity's intent, queues it and clears it from the intent so a later
	/// resume does not read it again.
	/// </summary>
	public static void ResumeApplication()
	{
		using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent");
			string link = intent.Call<string>("getDataString");
			if (string.IsNullOrEmpty(link))
				return;
			if (!pending.Contains(link))
				pending.Add(link);
			intent.Call<AndroidJavaObject>("setData", new object[] { null });
		}
	}

	/// <summary>
	/// Runs the queued links: one of another protocol or of a type with no handler is dropped.
	/// </summary>
	public static void DoPendingDeeplinks()
	{
		if (pending.Count == 0)
			return;
		string[] links = pending.ToArray();
		pending.Clear();
		foreach (string link in links)
			Run(link);
	}

	static void Run(string link)
	{
		int separator = link.IndexOf("://", StringComparison.Ordinal);
		if (separator < 0 || !string.Equals(link.Substring(0, separator), deeplinkProtocol, StringComparison.OrdinalIgnoreCase))
			return;
		string rest = link.Substring(separator + 3);

		Dictionary<string, object> args = new Dictionary<string, object>();
		int query = rest.IndexOf('?');
		if (query >= 0)
		{
			foreach (string pair in rest.Substring(query + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
				args[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
			}
			rest = rest.Substring(0, query);
		}

		int slash = rest.IndexOf('/');
		string type = slash < 0 ? rest : rest.Substring(0, slash);
		string path = slash < 0 ? string.Empty : Uri.UnescapeDataString(rest.Substring(slash + 1).TrimEnd('/'));

		Action<string, Dictionary<string, object>> handler;
		if (handlers.TryGetValue(type, out handler))
			handler(path, args);
	}
}
