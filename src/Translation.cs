using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The translation table: the common files (Common, then the Global's additional common files)
/// from Resources/Common/Translations/&lt;Language&gt;/ and the game's (Game, then the Global's
/// additional files) from Resources/&lt;root&gt;/Translations/&lt;Language&gt;/, later files
/// overriding earlier ones, and English under any other language. File form: "key=value" lines,
/// "#" comments, "\n" for a new line, {0}.. for Format's arguments.
/// </summary>
public static class Translation
{
	const string DEFAULT_LANGUAGE = "English";
	const string PREFIX = "t9n:";

	/// <summary>Raised whenever the table is (re)loaded.</summary>
	public static event Action onUpdateTranslationTable;

	static string language = DEFAULT_LANGUAGE;
	static Dictionary<string, string> table;
	// The Global names the additional files; a table loaded before it exists is loaded again once it does.
	static bool loadedWithGlobal;

	/// <summary>The text of the key; the key itself when the table lacks it.</summary>
	public static string Get(string key)
	{
		if (table == null || (!loadedWithGlobal && Global.instance != null))
			Load();

		string value;
		return table.TryGetValue(key, out value) ? value : key;
	}

	public static string Format(string key, params object[] args)
	{
		return string.Format(Get(key), args);
	}

	/// <summary>Translates a "t9n:key" string; any other string stays as it is.</summary>
	public static string Str(string str)
	{
		if (str != null && str.StartsWith(PREFIX))
			return Get(str.Substring(PREFIX.Length));
		return str;
	}

	public static void SetLanguage(string newLanguage)
	{
		language = newLanguage;
		Load();
	}

	static void Load()
	{
		table = new Dictionary<string, string>();
		loadedWithGlobal = Global.instance != null;
		LoadLanguage(DEFAULT_LANGUAGE);
		if (language != DEFAULT_LANGUAGE)
			LoadLanguage(language);

		if (onUpdateTranslationTable != null)
			onUpdateTranslationTable();
	}

	static void LoadLanguage(string lang)
	{
		Global global = Global.instance;
		LoadFiles("Common/Translations/" + lang + "/", "Common", loadedWithGlobal ? global.GetAdditionalCommonTranslationFiles() : null);
		LoadFiles(Global.ResourceRoot + "/Translations/" + lang + "/", "Game", loadedWithGlobal ? global.GetAdditionalTranslationFiles() : null);
	}

	static void LoadFiles(string folder, string main, string[] additional)
	{
		LoadFile(folder + main);
		if (additional != null)
			foreach (string name in additional)
				LoadFile(folder + name);
	}

	static void LoadFile(string path)
	{
		TextAsset file = Resources.Load<TextAsset>(path);
		if (file == null)
			return;

		foreach (string rawLine in file.text.Split('\n'))
		{
			string line = rawLine.TrimEnd('\r');
			int eq = line.IndexOf('=');
			if (line.StartsWith("#") || eq <= 0)
				continue;
			table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
	}
}
