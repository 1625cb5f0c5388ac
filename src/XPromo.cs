using UnityEngine;

/// <summary>
/// Cross-promotion of another of the maker's games. The promotion server is a plain stand-in with no
/// promotion: nothing is loaded, so no promotion shows unless its data is set (as a test can).
/// </summary>
public class XPromo
{
	public static XPromo instance = new XPromo();

	/// <summary>The promotion's data arrived from the server.</summary>
	public bool loaded;
	/// <summary>The promoted game can be offered (not installed, promotion running).</summary>
	public bool available;
	public string game;
	public string url;
	public string analyticsTag;
	public string iconUrl;
	public Sprite xPromoSprite;

	/// <summary>
	/// Adds the start screen's notification for the promoted game when there is one.
	/// </summary>
	public static void SetupXPromoNotification()
	{
		XPromo xp = instance;
		if (!xp.loaded || !xp.available)
			return;

		var n = new DraranorMessages.Notification { id = "XPROMO", title = xp.game, sub = "t9n:notification.expand" };
		n.icon.url = xp.iconUrl;
		n.icon.color = Color.white;
		n.icon.sdf = false;
		n.persist = false;
		n.priority = DraranorMessages.Notification.Priority.Low;
		n.onTap = delegate
		{
			Analytics.NotificationOffer(xp.analyticsTag, true);
			Application.OpenURL(xp.url);
		};
		DraranorMessages.AddNotification(n);
	}
}
