using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The achievements and their ids on the sign-in platforms (Resources/&lt;root&gt;/GameCenter_GPGSConfig.json).
/// Each gets the numeric id of its place in the list; an empty platform id means it is never
/// reported there.
/// </summary>
public class GameCenter_GPGSConfig : ScriptableObject
{
	[Serializable]
	public class Achievement
	{
		public string name;
		[NonSerialized] public int id;
		public string gpgsID;
		public string gamecenterID;
	}

	[SerializeField] Achievement[] list;

	Dictionary<string, Achievement> _achievements;
	/// <summary>By name.</summary>
	public Dictionary<string, Achievement> achievements
	{
		get
		{
			if (_achievements == null)
			{
				_achievements = new Dictionary<string, Achievement>();
				for (int i = 0; i < list.Length; i++)
				{
					list[i].id = i;
					_achievements.Add(list[i].name, list[i]);
				}
			}
			return _achievements;
		}
	}

	static GameCenter_GPGSConfig _instance;
	public static GameCenter_GPGSConfig instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<GameCenter_GPGSConfig>(Global.ResourceRoot + "/GameCenter_GPGSConfig");
			return _instance;
		}
	}
}
