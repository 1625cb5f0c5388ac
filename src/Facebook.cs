using UnityEngine;

/// <summary>
/// The Facebook SDK's side of the game. The SDK behind it is a plain stand-in: launch is logged with
/// the app id, nobody signs in, and it has no app links, so it registers no deep-link handlers.
/// </summary>
public static class Facebook
{
	public static string appId;

	public static void OnLaunch(string appId)
	{
		Facebook.appId = appId;
		Debug.Log("Facebook.OnLaunch");
	}

	public static void RegisterDeeplinkHandlers()
	{
	}
}
