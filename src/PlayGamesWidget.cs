using UnityEngine;

/// <summary>
/// The start screen's Play Games widget. Its service is the engine's plain Social stand-in; the widget
/// keeps whether it may be used, as the menu enables and disables it.
/// </summary>
public static class PlayGamesWidget
{
	public static bool interactable = true;

	public static void EnableInteraction(bool enable)
	{
		interactable = enable;
	}
}
