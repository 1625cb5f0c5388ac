using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A DynamicDialog that answers by itself when its time runs out: the Dialog/Timer text counts
/// down the whole seconds left, and at zero the dialog closes with result 0, the first button.
/// </summary>
public class TimedDynamicDialog : DynamicDialog
{
	Text timerText;

	public TimedDynamicDialog(Transform root) : base(root)
	{
		timerText = root.Get<Text>("Dialog/Timer");
	}

	public void Show(string title, string text, Sprite iconSprite, bool iconIsSdf, Action<int> onResult, float timeout, params string[] buttonLabels)
	{
		Show(title, text, iconSprite, iconIsSdf, onResult, buttonLabels);
		Global.instance.StartCoroutine(CountDown(showCount, timeout));
	}

	IEnumerator CountDown(int id, float timeLeft)
	{
		// Real time, so a slowed or paused game does not stretch the wait.
		while (id == showCount && active)
		{
			timerText.text = Mathf.CeilToInt(timeLeft).ToString();
			if (timeLeft <= 0)
			{
				Close(0);
				yield break;
			}
			yield return null;
			timeLeft -= Time.unscaledDeltaTime;
		}
	}
}
