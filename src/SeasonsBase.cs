using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Seasons of the year (Christmas, Halloween, ...) from the dates in Resources/&lt;root&gt;/Seasons.txt:
/// one season a line, "Name MM-DD MM-DD", first and last day included; a start after the end runs
/// over the new year. Update sets each season's active flag from today's date.
/// </summary>
public static class SeasonsBase
{
	public class Season
	{
		public string name;
		public bool active;
		public int start, end;	// month * 100 + day
	}

	static Dictionary<string, Season> seasons;

	public static void Update()
	{
		if (seasons == null)
			Load();

		DateTime now = DateTime.Now;
		int today = now.Month * 100 + now.Day;
		foreach (Season s in seasons.Values)
			s.active = s.start <= s.end ? (today >= s.start && today <= s.end) : (today >= s.start || today <= s.end);
	}

	/// <summary>The season of that name; an unknown one is never active.</summary>
	public static Season Get(string name)
	{
		if (seasons == null)
			Update();

		Season s;
		return seasons.TryGetValue(name, out s) ? s : new Season { name = name };
	}

	static void Load()
	{
		seasons = new Dictionary<string, Season>();
		TextAsset file = Resources.Load<TextAsset>(Global.ResourceRoot + "/Seasons");
		foreach (string line in file.text.Split('\n'))
		{
			string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 3 || parts[0].StartsWith("#"))
				continue;
			seasons[parts[0]] = new Season { name = parts[0], start = MonthDay(parts[1]), end = MonthDay(parts[2]) };
		}
	}

	static int MonthDay(string mmdd)
	{
		string[] md = mmdd.Split('-');
		return int.Parse(md[0]) * 100 + int.Parse(md[1]);
	}
}
