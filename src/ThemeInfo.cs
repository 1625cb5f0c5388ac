using UnityEngine;
using System;

/// <summary>
/// A world theme: its name, the logic flags its generation rules and vertex filters read, and its
/// lighting. The static side holds the theme in play (an index into ThemeInfoSet.data), which
/// starts as the player's saved preference.
/// </summary>
[Serializable]
public class ThemeInfo
{
	const string PREFERENCE_KEY = "ThemePreference";

	public string name;
	public string[] stateFlags;
	public bool overrideLighting;
	public Vector3 lightRotation;
	public Color lightColor;
	public float lightIntensity = 1f;

	static int _currentIndex = -1;

	public static int currentIndex
	{
		get
		{
			if (_currentIndex < 0)
				_currentIndex = PlayerPrefs.GetInt(PREFERENCE_KEY, 0);
			return _currentIndex;
		}
	}

	public static ThemeInfo current
	{
		get { return ThemeInfoSet.instance.data[currentIndex]; }
	}

	public static void SetTheme(int index)
	{
		_currentIndex = index;
	}

	/// <summary>Saves the theme a later launch starts in.</summary>
	public static void SetThemePreference(int index)
	{
		PlayerPrefs.SetInt(PREFERENCE_KEY, index);
		PlayerPrefs.Save();
	}
}
