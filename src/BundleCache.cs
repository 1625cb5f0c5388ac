using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The asset bundles kept under Application.persistentDataPath/&lt;name&gt;/: one file per bundle and
/// an index ("version" line, then "bundle md5" lines). The cache is ready when every indexed
/// bundle is there intact (and of the configured version, if one is set). It is filled from a pack
/// in Resources: a text asset holding the bundles, each starting with a line "### bundle.name".
/// The bundle cache server is a stand-in that can't be had: nothing is ever fetched from it, so
/// its address from SetConfig is only kept.
/// </summary>
public class BundleCache
{
	const string INDEX_FILE = "index";
	const string BUNDLE_MARK = "### ";

	readonly string folder;
	string server;
	string version;
	bool ready;

	public BundleCache(string name)
	{
		folder = Path.Combine(Application.persistentDataPath, name);
	}

	/// <summary>The cache server's address and the bundle version asked for; null for none.</summary>
	public void SetConfig(string server, string version)
	{
		this.server = server;
		this.version = version;
	}

	/// <summary>Checks what the cache folder holds and sets IsReady.</summary>
	public void Scan()
	{
		ready = false;
		string indexPath = Path.Combine(folder, INDEX_FILE);
		if (!File.Exists(indexPath))
			return;

		string[] lines = File.ReadAllLines(indexPath);
		if (lines.Length < 2 || (version != null && lines[0] != version))
			return;

		for (int i = 1; i < lines.Length; i++)
		{
			string[] entry = lines[i].Split(' ');
			string path = Path.Combine(folder, entry[0]);
			if (!File.Exists(path) || Hash(File.ReadAllBytes(path)) != entry[1])
				return;
		}
		ready = true;
	}

	public bool IsReady()
	{
		return ready;
	}

	/// <summary>Copies the bundles of the pack at that Resources path into the cache.</summary>
	public IEnumerator PopulateFromResources(string packPath)
	{
		ResourceRequest request = Resources.LoadAsync<TextAsset>(packPath);
		yield return request;

		TextAsset pack = request.asset as TextAsset;
		if (pack == null)
		{
			Debug.LogError("BundleCache: no bundle pack at " + packPath);
			yield break;
		}

		Directory.CreateDirectory(folder);
		StringBuilder index = new StringBuilder();
		index.Append(version ?? "resources").Append('\n');

		string name = null;
		StringBuilder content = new StringBuilder();
		foreach (string line in (pack.text + "\n" + BUNDLE_MARK).Split('\n'))
		{
			if (!line.StartsWith(BUNDLE_MARK))
			{
				content.Append(line).Append('\n');
				continue;
			}
			if (name != null)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(content.ToString());
				File.WriteAllBytes(Path.Combine(folder, name), bytes);
				index.Append(name).Append(' ').Append(Hash(bytes)).Append('\n');
			}
			name = line.Substring(BUNDLE_MARK.Length).Trim();
			content.Clear();
		}
		File.WriteAllText(Path.Combine(folder, INDEX_FILE), index.ToString().TrimEnd('\n'));
		Resources.UnloadAsset(pack);
	}

	/// <summary>The cached bundle of that name; null when the cache lacks it.</summary>
	public AssetBundle LoadBundleSync(string name)
	{
		string path = Path.Combine(folder, name);
		if (!File.Exists(path))
		{
			Debug.LogError("BundleCache: bundle " + name + " is not cached");
			return null;
		}
		Debug.Log("BundleCache: loading bundle " + name);
		return AssetBundle.LoadFromMemory(File.ReadAllBytes(path));
	}

	static string Hash(byte[] bytes)
	{
		return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
	}
}
