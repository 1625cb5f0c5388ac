using UnityEngine;

/// <summary>
/// The replay challenge screen: a challenge link opens it, and a shared replay's link goes out
/// from here. Its own UI is not in this project, so it shows as an empty panel.
/// </summary>
public class ChallengeScreen : MonoBehaviour
{
	static ChallengeScreen instance;

	public GameObject panel;

	/// <summary>
	/// True while the screen shows; the start screen does not enter the menu meanwhile.
	/// </summary>
	public bool active { get { return panel.activeSelf; } }

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Registers the "challenge" link, which opens this screen.
	/// </summary>
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterDeeplinkHandler("challenge", (path, args) => {
			instance.panel.SetActive(true);
			Analytics.OpenScreen("Challenge");
		});
	}

	/// <summary>
	/// Shares the link through the device's share sheet; body holds a {0} slot for the url.
	/// </summary>
	public static void GenerateAndShareLink(string url, string subject, string body, Transform origin, string imageFilePath)
	{
		Global.Share(origin, subject, string.Format(body, url), imageFilePath);
	}
}
