using UnityEngine;
using System;

/// <summary>
/// A theme as this game shows it: themeUIname is both the translation key of its name and the
/// theme part of its bundle names (vehicles.&lt;themeUIname&gt;, costumes.&lt;themeUIname&gt;).
/// </summary>
[Serializable]
public class BrakesThemeInfo : ThemeInfo
{
	public string themeUIname;
	public Sprite themeIcon;
	public Color themeIconBGColor;
}
