using System;
using UnityEngine;

/// <summary>
/// Screen recording of a run and its share sheet (ReplayKit). The recorder behind it is a plain
/// stand-in: this platform has no screen recorder, so nothing is recorded and the share sheet closes
/// at once, handing back to the caller.
/// </summary>
public static class ReplayManager
{
	public static void StopRecording()
	{
		Debug.Log("ReplayManager.StopRecording");
	}

	/// <summary>
	/// Shows the recording's share sheet over the given area; onClose runs when it closes.
	/// </summary>
	public static void ShowUI(RectTransform area, Action onClose)
	{
		Debug.Log("ReplayManager.ShowUI: no screen recording on this platform");
		if (onClose != null)
			onClose();
	}
}
