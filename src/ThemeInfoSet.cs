using UnityEngine;

/// <summary>
/// The themes, in theme index order (Resources/&lt;root&gt;/ThemeSet.json).
/// </summary>
public class ThemeInfoSet : ScriptableObject
{
	[SerializeField] BrakesThemeInfo[] themes;

	public ThemeInfo[] data
	{
		get { return themes; }
	}

	static ThemeInfoSet _instance;
	public static ThemeInfoSet instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<ThemeInfoSet>(Global.ResourceRoot + "/ThemeSet");
			return _instance;
		}
	}

	/// <summary>The theme of that name; null when none has it.</summary>
	public BrakesThemeInfo GetTheme(string name)
	{
		return System.Array.Find(themes, t => t.name == name);
	}
}
