using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// A grammar that a SequenceProducer expands into section (or prop) names. The rules text:
///   # a comment
///   Name -> alternative | alternative | ...
/// An alternative is a list of symbols separated by spaces; it may be empty. A symbol that has rules
/// is expanded by them, any other symbol is yielded as it is (a section or prop name, with a leading
/// '-' for one placed reversed). An alternative may start with [FlagA,FlagB]: it is only chosen when
/// the logic state holds all of those flags; and with {ModeA,ModeB}: every symbol it yields carries
/// those mode flags. More lines for one name add alternatives. Flag and mode names share one set of
/// bits, numbered in the order they first appear.
/// Rules are cached by the hash of their text under Application.persistentDataPath, so a recording
/// made with other rules can still be played back with them.
/// </summary>
public class GenerationRules
{
	public class Alternative
	{
		public int required;
		public int modes;
		public string[] symbols;
	}

	public Dictionary<string, List<Alternative>> rules = new Dictionary<string, List<Alternative>>();
	/// <summary>The hash of the text these rules were read from (set by FromResource).</summary>
	public string hash;
	private List<string> flagNames = new List<string>();

	public GenerationRules(string contents)
	{
		foreach (string rawLine in contents.Split('\n'))
		{
			string line = rawLine.Trim();
			int arrow = line.IndexOf("->", StringComparison.Ordinal);
			if (line.Length == 0 || line[0] == '#' || arrow < 0)
				continue;

			string name = line.Substring(0, arrow).Trim();
			List<Alternative> alternatives;
			if (!rules.TryGetValue(name, out alternatives))
				rules[name] = alternatives = new List<Alternative>();

			foreach (string text in line.Substring(arrow + 2).Split('|'))
			{
				Alternative alternative = new Alternative();
				string rest = text.Trim();
				while (rest.Length > 0 && (rest[0] == '[' || rest[0] == '{'))
				{
					int close = rest.IndexOf(rest[0] == '[' ? ']' : '}');
					int bits = GetFlags(rest.Substring(1, close - 1));
					if (rest[0] == '[')
						alternative.required |= bits;
					else
						alternative.modes |= bits;
					rest = rest.Substring(close + 1).Trim();
				}
				alternative.symbols = rest.Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
				alternatives.Add(alternative);
			}
		}
	}

	private int GetFlags(string list)
	{
		int bits = 0;
		foreach (string flag in list.Split(','))
		{
			string name = flag.Trim();
			if (name.Length == 0)
				continue;
			if (!flagNames.Contains(name))
				flagNames.Add(name);
			bits |= 1 << flagNames.IndexOf(name);
		}
		return bits;
	}

	/// <summary>The bits of the given flags that these rules name; other flags are ignored.</summary>
	public int GetLogicState(string[] flags)
	{
		int state = 0;
		if (flags != null)
		{
			foreach (string flag in flags)
			{
				int index = flagNames.IndexOf(flag);
				if (index >= 0)
					state |= 1 << index;
			}
		}
		return state;
	}

	/// <summary>
	/// The rules at the Resources path; when hash names other rules that the cache holds, those.
	/// The local rules are cached by their hash.
	/// </summary>
	public static GenerationRules FromResource(string path, string hash)
	{
		string contents, localHash, cached;
		GetContentsAndHashOfFile(path, out contents, out localHash);

		string file = GetCachePath(localHash);
		if (!File.Exists(file))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, contents);
		}

		if (!string.IsNullOrEmpty(hash) && hash != localHash && GetContentsOfCachedRules(out cached, hash))
			contents = cached;
		else
			hash = localHash;
		return new GenerationRules(contents) { hash = hash };
	}

	public static void GetContentsAndHashOfFile(string path, out string contents, out string hash)
	{
		contents = Resources.Load<TextAsset>(path).text;
		hash = GetHash(contents);
	}

	/// <summary>The cached rules whose text has this hash; false when the cache holds none.</summary>
	public static bool GetContentsOfCachedRules(out string contents, string hash)
	{
		contents = null;
		if (string.IsNullOrEmpty(hash))
			return false;

		string file = GetCachePath(hash);
		if (!File.Exists(file))
			return false;

		string text = File.ReadAllText(file);
		if (GetHash(text) != hash)
			return false;
		contents = text;
		return true;
	}

	private static string GetHash(string contents)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(contents))).ToLowerInvariant();
	}

	private static string GetCachePath(string hash)
	{
		return Path.Combine(Application.persistentDataPath, "Rules", hash + ".txt");
	}
}
