/*
 * Loads game assets from cached asset bundles. InitAsync must run to completion first: it creates
 * the shared bundle cache, configures it from a verified Resources text asset, and fills it from a
 * packaged copy until it reports ready. The synchronous loaders then open bundles by name on first
 * use and keep them in per-kind dictionaries or static fields. They pull prefabs or sprites out of
 * those bundles by full asset path, with item set numbers mapped to theme bundle names through the
 * theme map database. Calls to the PatchShaders helpers are compiled only when UNITY_EDITOR is
 * defined.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class BrakesBundleManager
{
	public static BundleCache bundleCache = null;
	private static string currentTheme = null;

	private const string BUNDLE_CACHE_NAME = "gamedata";
	private const string BUNDLE_RES_CONFIG_PATH = "{0}/gamedataConfig";
	private const string BUNDLE_RES_PACK_PATH = "{0}/gamedata";

	static AssetBundle logoBundle;
	static AssetBundleCreateRequest commonShadersReq;

	//This HAS to be called prior to playing the assetbundle!!!
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void PatchShaders(GameObject prefab)
	{
		Renderer[] renderersInAsset = prefab.GetComponentsInChildren<Renderer>();
		foreach (var renderer in renderersInAsset)
		{
			if (renderer.sharedMaterial == null)
				continue;
			
			// Swaps the material's shader for the one found under the same name, so the shader
			// stored in the bundle is replaced by the one available locally.
			renderer.sharedMaterial.shader = Shader.Find(renderer.sharedMaterial.shader.name);
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void PatchShaders(AssetBundle bundle)
	{
		Material[] materialsInBundle = bundle.LoadAllAssets<Material>();
		foreach (var material in materialsInBundle)
		{
			material.shader = Shader.Find(material.shader.name);
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void PatchSkyboxShader()
	{
		RenderSettings.skybox.shader = Shader.Find(RenderSettings.skybox.shader.name);
	}

	public static bool IsReady()
	{
		return bundleCache != null && bundleCache.IsReady();
	}

	//============================
	// Bundle loading/caching stuff
	
	public static System.Collections.IEnumerator InitAsync()
	{
		bundleCache = new BundleCache(BUNDLE_CACHE_NAME);

		ResourceRequest load = Resources.LoadAsync<TextAsset>(string.Format(BUNDLE_RES_CONFIG_PATH, Global.ResourceRoot));
		yield return load;

		// The config text goes through DraranorKey.GetVerifiedString before it is used as the
		// cache server. The text asset is unloaded right after, since only this string is kept.
		string cacheServer = DraranorKey.GetVerifiedString((load.asset as TextAsset).text);
		Resources.UnloadAsset(load.asset);

		bundleCache.SetConfig(cacheServer, null);
		bundleCache.Scan();

		// Each pass copies the packaged bundles out of Resources and rescans. The inner
		// enumerator's steps are passed through, so the calling coroutine waits on them.
		while (!IsReady())
		{
			IEnumerator e = bundleCache.PopulateFromResources(string.Format(BUNDLE_RES_PACK_PATH, Global.ResourceRoot));
			while (e.MoveNext())
			{
				yield return e.Current;
			}

			bundleCache.Scan();
		}

		yield break;
	}

	static AssetBundle commonAB = null;

	static GameObject LoadPrefabFromAssetBundleSync(string bundleName, Dictionary<string, AssetBundle> bundles, string prefabPath)
	{
		return LoadPrefabFromAssetBundleSync(bundleName, bundles, new string[] { prefabPath });
	}

	static GameObject LoadPrefabFromAssetBundleSync(string bundleName, Dictionary<string, AssetBundle> bundles, string[] prefabPaths)
	{
		// common.base is opened once and held in a static field before any other bundle is looked
		// up.
		if (commonAB == null)
		{
			commonAB = bundleCache.LoadBundleSync("common.base");
		}

		string key = bundleName;
		AssetBundle bundle;

		// Each bundle is opened at most once per dictionary and reused on later calls with the
		// same name.
		if(!bundles.TryGetValue(key, out bundle))
		{
			bundle = bundleCache.LoadBundleSync(bundleName);
			bundles.Add(key, bundle);
		}

		GameObject prefab = null;
		// Paths are tried in order and the first prefab found wins; if none matches, null is
		// returned. For a costume, the ResourceRoot path is tried before the Common path.
		for(int i=0; i<prefabPaths.Length; i++)
		{
			prefab = bundle.LoadAsset<GameObject>("Assets/Resources/" + prefabPaths[i] + ".prefab");

			if(prefab != null)
				break;
		}

		return prefab;
	}

	public static GameObject LoadVehiclePrefabSync(VehicleInfo vehicle)
	{
		return LoadPrefabFromAssetBundleSync("vehicles." + GetBundleFromSet(vehicle.set), vehicleBundles, Global.ResourceRoot + "/Vehicles/" + vehicle.prefabName);
	}

	public static GameObject LoadVehicleGhostPrefabSync(VehicleInfo vehicle)
	{
		return LoadPrefabFromAssetBundleSync("vehicles.ghosts", vehicleBundles, Global.ResourceRoot + "/Ghosts/" + vehicle.prefabNameGhost);
	}

	public static GameObject LoadCostumePrefabSync(CostumeItemInfo costume)
	{
		string costumeDriver = DriverInfoSet.instance.data[costume.driver].driverFirstName;

		string[] costumePaths = new string[]
		{
			Global.ResourceRoot + "/Costumes/" + costumeDriver + "/" + costume.fbxName,
			"Common/Costumes/" + costumeDriver + "/" + costume.fbxName
		};

		return LoadPrefabFromAssetBundleSync("costumes." + GetBundleFromSet(costume.set), costumeBundles, costumePaths);
	}

	public static GameObject LoadCostumeGhostPrefabSync()
	{
		return LoadPrefabFromAssetBundleSync("vehicles.ghosts", vehicleBundles, Global.ResourceRoot + "/Ghosts/GhostBlue_M");
	}

	private static string GetBundleFromSet(int set)
	{
		ThemeMapDatabase.MapLocation[] themeLocationsSet = ThemeMapDatabase.instance.content;

		//This will happen when we try to load an item that isn't in the theme map database.
		//e.g. Special Edition items.
		//We use the extra items bundle for those.
		if (set < 0 || set >= themeLocationsSet.Length)
		{
			return "extra";
		}
			
		// For example, set 2 gives the themeUIname of entry 2, so a vehicle bundle becomes
		// "vehicles." plus that name, while set -1 gives "vehicles.extra".
		return themeLocationsSet[set].theme.themeUIname;
	}

	public static Sprite LoadTitleLogo(string name) {
		string logoPath = "Assets/Resources/" + Global.ResourceRoot + "/Logos/TitleLogo";

		// A null or empty name yields ".../Logos/TitleLogo.png", while a name such as "Night"
		// yields ".../Logos/TitleLogoNight.png".
		if (!string.IsNullOrEmpty(name)) {
			logoPath += name;
		}
		logoPath += ".png";

		if (logoBundle == null) {
			logoBundle = bundleCache.LoadBundleSync("common.logos");
		}

		return logoBundle.LoadAsset<Sprite>(logoPath);
	}

	private static Dictionary<string, AssetBundle> vehicleBundles = new Dictionary<string, AssetBundle>();
	private static Dictionary<string, AssetBundle> costumeBundles = new Dictionary<string, AssetBundle>();
}
