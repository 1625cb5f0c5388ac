using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the player's stats one after another in its Text; the stats come from GetTickerStatsFunc.
/// </summary>
public class StatsTicker : MonoBehaviour
{
	public static Func<string[]> GetTickerStatsFunc;

	public float interval = 3f;

	Text label;
	string[] stats;
	int index;
	float nextTime;

	void Awake()
	{
		label = GetComponent<Text>();
	}

	void OnEnable()
	{
		stats = GetTickerStatsFunc != null ? GetTickerStatsFunc() : new string[0];
		index = 0;
		nextTime = 0f;
	}

	void Update()
	{
		if (stats.Length == 0 || Time.unscaledTime < nextTime)
			return;
		label.text = stats[index];
		index = (index + 1) % stats.Length;
		nextTime = Time.unscaledTime + interval;
	}
}
