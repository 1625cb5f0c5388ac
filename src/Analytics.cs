/*
 * Builds each event as one line: its name, then key=value pairs. Each line is logged and kept in a
 * pending list until Flush logs the count and clears the list. Each public method maps one game
 * event to a fixed event name and fixed parameter keys, and passes its arguments through Send in
 * that order.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's analytics events. The analytics service behind it is a plain stand-in: each event is
/// written to the log as "Analytics: Name key=value ..." and held until Flush hands the batch over.
/// </summary>
public static class Analytics
{
	/// <summary>
	/// Events since the last Flush, in the order they were sent; every event method adds to this
	/// one list.
	/// </summary>
	static readonly List<string> pending = new List<string>();

	/// <summary>
	/// Parameters alternate key and value, and an odd trailing key is dropped. For example,
	/// Send("X", "a", 1, "b") gives "X a=1".
	/// </summary>
	static void Send(string eventName, params object[] parameters)
	{
		var line = new System.Text.StringBuilder(eventName);
		// Parameters come in name, value pairs.
		for (int i = 0; i + 1 < parameters.Length; i += 2)
			line.Append(' ').Append(parameters[i]).Append('=').Append(System.Convert.ToString(parameters[i + 1], CultureInfo.InvariantCulture));
		// The event is kept before logging, so Flush counts it even if nothing reads the log.
		pending.Add(line.ToString());
		Debug.Log("Analytics: " + line);
	}

	/// <summary>
	/// Hands the held events to the service (pause and quit).
	/// </summary>
	public static void Flush()
	{
		// With nothing pending, Flush writes no log line.
		if (pending.Count == 0)
			return;
		Debug.Log("Analytics: Flush " + pending.Count + " events");
		// Clearing after the count is logged makes the next Flush report only newer events.
		pending.Clear();
	}

	public static void OpenScreen(string screen) { Send("OpenScreen", "screen", screen); }
	public static void StartMenuButton(string button) { Send("StartMenuButton", "button", button); }
	public static void AdvertisingEvent(string adType, string result) { Send("AdvertisingEvent", "type", adType, "result", result); }
	/// <summary>
	/// With no parameters, the line is just the name.
	/// </summary>
	public static void RewardAdSuccess() { Send("RewardAdSuccess"); }
	/// <summary>
	/// Booleans are written as "True" or "False".
	/// </summary>
	public static void NotificationOffer(string tag, bool accepted) { Send("NotificationOffer", "tag", tag, "accepted", accepted); }
	/// <summary>
	/// For example, ("x", "ok", false, 12) gives "PopupOfferDismissed tag=x button=ok closed=False
	/// seconds=12".
	/// </summary>
	public static void PopupOfferDismissed(string tag, string button, bool closed, int secondsShown) { Send("PopupOfferDismissed", "tag", tag, "button", button, "closed", closed, "seconds", secondsShown); }
	public static void CoinsForProductEvent(string action, string productId) { Send("CoinsForProduct", "action", action, "product", productId); }
	public static void DraranorScreenBanner(string game, bool tapped) { Send("DraranorScreenBanner", "game", game, "tapped", tapped); }
	/// <summary>
	/// Because formatting uses the invariant culture, 1234.5 is always written "1234.5", never with
	/// a comma.
	/// </summary>
	public static void NewBest(double distance) { Send("NewBest", "distance", distance); }
	public static void GameOverBanner(string banner, bool accepted) { Send("GameOverBanner", "banner", banner, "accepted", accepted); }
	public static void GameOverBannerDisplayed(string banner) { Send("GameOverBannerDisplayed", "banner", banner); }
	public static void CoinsCollectedInRun(double coins) { Send("CoinsCollectedInRun", "coins", coins); }
	public static void RevivePopup(bool accepted) { Send("RevivePopup", "accepted", accepted); }
	public static void GameReplay() { Send("GameReplay"); }
	public static void GameOver(double distance, bool challenge) { Send("GameOver", "distance", distance, "challenge", challenge); }
	public static void SharedReplay(bool storedLink) { Send("SharedReplay", "storedLink", storedLink); }
	public static void VehicleSelected(int vehicle) { Send("VehicleSelected", "vehicle", vehicle); }
	public static void FreeTrial(int vehicle, bool accepted, bool fromGarage) { Send("FreeTrial", "vehicle", vehicle, "accepted", accepted, "garage", fromGarage); }
	public static void UnlockTheme(string theme) { Send("UnlockTheme", "theme", theme); }
	public static void CompletedMapMilestone(string milestone, bool equipped) { Send("CompletedMapMilestone", "milestone", milestone, "equipped", equipped); }
}
