using System;
using UnityEngine;

/// <summary>
/// In-game web pages. The web view behind it is a plain stand-in: it keeps the object it lives on
/// and the callbacks run around a page (mute while open, unmute on close); no page is shown.
/// </summary>
public static class DraranorWebView
{
	public static GameObject host;
	public static Action onOpen;
	public static Action onClose;

	public static void Setup(GameObject host, Action onOpen, Action onClose)
	{
		DraranorWebView.host = host;
		DraranorWebView.onOpen = onOpen;
		DraranorWebView.onClose = onClose;
		Debug.Log("DraranorWebView.Setup " + host.name);
	}
}
