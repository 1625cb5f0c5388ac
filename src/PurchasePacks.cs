using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

/// <summary>
/// The packs sold in the store, each a product holding other products (vehicles, costumes, packs).
/// Packs come from the cache (packs.json under Application.persistentDataPath, as the game's
/// server last sent them) and from Resources/&lt;root&gt;/Packs.json; a pack already loaded keeps
/// its first version. A pack with a season is valid only while that season is on.
/// File form: a JSON list of { "productID", "title" (translation key), "productIDs", "season" }.
/// </summary>
public static class PurchasePacks
{
	public class Pack
	{
		public string productID;
		public string[] productIDs;
		public string titleKey;
		public string season;

		public string title { get { return Translation.Get(titleKey); } }
	}

	static List<Pack> packs = new List<Pack>();

	public static void LoadAllFromCache()
	{
		string path = Path.Combine(Application.persistentDataPath, "packs.json");
		if (File.Exists(path))
			Add(File.ReadAllText(path));
	}

	public static void LoadAllFromResources()
	{
		TextAsset file = Resources.Load<TextAsset>(Global.ResourceRoot + "/Packs");
		Add(file.text);
	}

	static void Add(string json)
	{
		foreach (object item in (List<object>)Json.Deserialize(json))
		{
			Dictionary<string, object> fields = (Dictionary<string, object>)item;
			string id = (string)fields["productID"];
			if (GetPackFromPackProductID(id) != null)
				continue;

			object season;
			packs.Add(new Pack {
				productID = id,
				titleKey = (string)fields["title"],
				productIDs = ((List<object>)fields["productIDs"]).ConvertAll(p => (string)p).ToArray(),
				season = fields.TryGetValue("season", out season) ? (string)season : null
			});
		}
	}

	public static Pack[] GetAllPacks()
	{
		return packs.ToArray();
	}

	public static Pack[] GetAllValidPacks()
	{
		return packs.FindAll(p => string.IsNullOrEmpty(p.season) || SeasonsBase.Get(p.season).active).ToArray();
	}

	public static string[] GetPackIDs()
	{
		return packs.ConvertAll(p => p.productID).ToArray();
	}

	/// <summary>Null for an unknown id.</summary>
	public static Pack GetPackFromPackProductID(string productID)
	{
		return packs.Find(p => p.productID == productID);
	}
}
