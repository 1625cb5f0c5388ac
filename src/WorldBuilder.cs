/*
 * Streams an endless track of level sections ahead of a moving target along world z, and recycles
 * the ones it has passed through a section pool that outlives scene loads. Awake loads the rules
 * and a seed, builds both pools and creates the symbol sequence. Start takes the scene's start
 * section as the chain's tail, and StartBuild fills the track ahead. Each Update then appends or
 * releases at most one section through the doubly linked next/previous chain.
 * WorldBuilderRecordingInfo stores the seed and both rule hashes so that a replay can check
 * whether the same rules can be loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class WorldBuilder : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; OnDestroy clears it only if it still points at this builder.
	/// </summary>
	public static WorldBuilder instance;
	/// <summary>
	/// Start symbol handed to SequenceProducer, which expands it into section names.
	/// </summary>
	public static string axiom = "Level";
	[System.NonSerialized]
	private	Transform	target;
	[System.NonSerialized]
	public int			stepCount = 0;

	public float             sectionZOffset;

	/// <summary>
	/// Example: target z 100 and last end point z 230 give 130, which is below 140, so a section is
	/// appended.
	/// </summary>
	public int               minDistanceFromEnd = 140;
	/// <summary>
	/// The first section is released once the target is more than this many units past its end
	/// point.
	/// </summary>
	public int               minDistanceFromStart = 120;
	public VertexBakeConfig  bakeConfig;
	public Light             bakeLight;

	public static event Action<WorldSection> onWorldSectionAdded;

	/// <summary>
	/// Static and marked DontDestroyOnLoad, so pooled sections survive between builders.
	/// sectionsPoolTheme is the theme index they were built for, and -1 means none.
	/// </summary>
	private static ObjectPool sectionsPool;
	private static int sectionsPoolTheme = -1;
	/// <summary>
	/// Head of the live chain. StartBuild sets it to the section after the start section, so the
	/// scene's start section is never released by UpdateSections.
	/// </summary>
	private WorldSection        firstSection;
	private WorldSection        lastSection;
	/// <summary>
	/// -1 means unset. The GetRNGSeed callback may assign it during Awake before a random seed is
	/// drawn.
	/// </summary>
	public static int	rngSeed = -1;
	private static GenerationRules rules;
	private static GenerationRules prop_rules;
	private static int propRulesState;
	private SequenceProducer    sequence;
	private System.Random rng;
	public static string rulesHash;
	public static string propRulesHash;
	public static Action GetRNGSeed;
	/// <summary>
	/// Extra state names whose logic bits are ORed into the theme's bits before the sequence is
	/// built.
	/// </summary>
	public static string[] additionalState;

	public ObjectPool        propsPool;

	////////////////////////////////////////////////////////////////////////////
	//
	public GameObject GetPrefab(string propName)
	{
		return propsPool.GetPrefab(propName);
	}

	public GameObject GetProp(string propName)
	{
		return propsPool.GetObject(propName);
	}

	public void DespawnProp(GameObject prop)
	{
		// Without a pool the prop is destroyed outright instead of being released.
		if (propsPool != null)
			propsPool.ReleaseObject(prop);
		else
			GameObject.Destroy(prop);
	}

	public static void UnloadSectionMeshes(int exceptTheme = -1)
	{
		// A negative theme passes null, so no theme's bakes are kept.
		string exceptName = exceptTheme >= 0 ?
			ThemeInfoSet.instance.data[exceptTheme].name : null;
		VertexBakeConfig.UnloadAllBakes(exceptName);
	}

	public void CleanUpScene()
	{
		if (sectionsPool == null) 
		{
			return;
		}

		GameObject startGo = GameObject.Find("StartSection");
		WorldSection startSection = startGo != null ? startGo.GetComponent<WorldSection>() : null;
		if (startSection != null)
		{
			// The start section lives in the scene rather than in the pool, so it is only
			// unlinked, deactivated and torn down.
			startSection.next = null;
			startSection.gameObject.SetActive(false);
			startSection.TearDown();
		}

		// put all the active sections back in the pool
		for (WorldSection worldSection = firstSection; worldSection != null;)
		{
			// The successor is read before the links are cleared, because the loop continues from
			// it.
			WorldSection next = worldSection.next;
			worldSection.previous = null;
			worldSection.next = null;
			worldSection.gameObject.SetActive(false);
			worldSection.TearDown();
			sectionsPool.ReleaseObject(worldSection.gameObject);
			worldSection = next;
		}
	
		firstSection = null;
		lastSection = null;
		target = null;
	}

	////////////////////////////////////////////////////////////////////////////
	public static void ThemeTearDown()
	{
		//if this pool contains sections of a theme other than the current,
		//tear down each of its sections
		if (sectionsPool != null && sectionsPoolTheme != ThemeInfo.currentIndex)
		{
			Transform t = sectionsPool.transform;
			for (int index = 0; index < t.childCount; ++index)
			{
				WorldSection section = t.GetChild(index).GetComponent<WorldSection>();
				if (section != null)
					section.ThemeTearDown();
			}
			// Resetting to -1 makes the next Awake see a theme mismatch and take its
			// regenerate-or-rebuild path.
			sectionsPoolTheme = -1;
		}
	}

	// static properties
	static AssetBundle worldAB = null;
	static AssetBundle sectionsAB = null;
	static AssetBundle propsAB = null;

	////////////////////////////////////////////////////////////////////////////
	// Load all of the AssetBundle content asynchronously. Sets the static properties
	// above. These rely on being run before the WorldBuilder.Awake() starts instantiating worlds.
	// NB There's an acknowledged Unity bug with loading AssetBundles asynchronously that means that
	// the "Assets" folder needs to be stripped out of the path names by the building script (where the 
	// AssetBundle content is created) and in this file.
	// see http://forum.unity.com/threads/websockets-and-unet.410790/page-4#post-2752162
	public static IEnumerator PreloadAsync()
	{
		// All three names are in the set, so every branch runs.
		HashSet<string> filesToLoad = new HashSet<string> { "World", "Sections", "Props" };

		if (filesToLoad.Contains("World"))
		{
			// Yielding the nested iterator makes the coroutine wait for each bundle, so they load
			// in order: World, Sections, Props.
			yield return LoadAssetBundleFromResources("World", b => worldAB = b);
		}

		if (filesToLoad.Contains("Sections"))
		{
			yield return LoadAssetBundleFromResources("Sections", b => sectionsAB = b);
		}

		if (filesToLoad.Contains("Props"))
        {
			yield return LoadAssetBundleFromResources("Props", b => propsAB = b);
		}

		yield break;
	}

	private static IEnumerator LoadAssetBundleFromResources(string filename, Action<AssetBundle> onLoad)
	{
		//load and decompress the asset bundle
		ResourceRequest compressedRequest = Resources.LoadAsync<TextAsset>(Global.ResourceRoot + "/" + filename);
		yield return compressedRequest;
		// The text asset holds compressed bytes. These are decompressed and then loaded as a
		// bundle from memory.
		byte[] compressedBytes = ((TextAsset)compressedRequest.asset).bytes;
		byte[] uncompressedBytes = DraranorCompression.DecompressBytes(compressedBytes);
		AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(uncompressedBytes);
		yield return request;
		// The bundle is handed back through the callback because an iterator cannot have out
		// parameters.
		onLoad(request.assetBundle);
	}

	////////////////////////////////////////////////////////////////////////////
	public static IEnumerator LoadAssetBundlesAsync()
	{
		// Only worldAB is checked, because all three bundles are loaded and unloaded together.
		if (worldAB == null)
		{
			yield return LoadAssetBundleFromResources("World", b => worldAB = b);
			yield return LoadAssetBundleFromResources("Sections", b => sectionsAB = b);
			yield return LoadAssetBundleFromResources("Props", b => propsAB = b);
		}

		yield break;
	}

	public static void UnloadAssetBundles()
	{
		if (worldAB == null)
			return;

		// Unload(true) also destroys objects already loaded from each bundle.
		worldAB.Unload(true);
		sectionsAB.Unload(true);
		propsAB.Unload(true);
		worldAB = null;
		sectionsAB = null;
		propsAB = null;
	}

	private void Awake()
	{
		instance = this;

		VertexBakeConfig[] bakeConfigs;
		// A bake config inside the sections bundle replaces the inspector-assigned one.
		if (sectionsAB != null)
		{
			bakeConfigs = sectionsAB.LoadAllAssets<VertexBakeConfig>();
			if (bakeConfigs != null && bakeConfigs.Length > 0)
				bakeConfig = bakeConfigs[0];
		}

		bakeConfig.Load(ThemeInfoSet.instance.data[ThemeInfo.currentIndex].name);

		//we need a seed so that we can playback multiplayer ghost data if needed
		rngSeed = -1;
		if (GetRNGSeed != null)
			GetRNGSeed();
		if (rngSeed < 0)
		{
			rng = new System.Random();
			rngSeed = rng.Next();
		}
		rng = new System.Random(rngSeed);

		// The rules must be loaded before the SequenceProducer is constructed below.
		LoadRules();
		LoadPropRules();

		GameObject[][] prefabLists;
		if (propsAB != null)
		{
			prefabLists = new GameObject[][] {propsAB.LoadAllAssets<GameObject>()};
		}
		else
		{
			prefabLists = new GameObject[][] {
				Resources.LoadAll<GameObject>("Common/Props"),
                Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Props")};
		}

		var propPoolObject = new GameObject();
		propPoolObject.name = "Prop_Pool";
		propsPool = propPoolObject.AddComponent<ObjectPool>();
		propsPool.Init(prefabLists, true);

		// we create a pool for sections here, to avoid continual 
		// instantiating and destroying for each new section.
		if (sectionsPool != null && sectionsPoolTheme != ThemeInfo.currentIndex)
		{
			Transform t = sectionsPool.transform;
			for (int index = 0; index < t.childCount; ++index)
			{
				WorldSection section = t.GetChild(index).GetComponent<WorldSection>();
				if (section == null || !section.TryRegenerate())
				{
					Destroy(sectionsPool.gameObject);
					sectionsPool = null;
					break;
				}
			}
			sectionsPoolTheme = ThemeInfo.currentIndex;
		}

		if (sectionsPool == null)
		{
			GameObject[] sectionPrefabs;
			if (sectionsAB != null)
			{
				sectionPrefabs = sectionsAB.LoadAllAssets<GameObject>();
			}
			else
			{
				sectionPrefabs = Resources.LoadAll<GameObject>(Global.ResourceRoot + "/Sections");
			}
			var sectionPoolObject = new GameObject();
			// This keeps the pool object alive across scenes, to match its static reference.
			GameObject.DontDestroyOnLoad(sectionPoolObject);
			sectionPoolObject.name = "Section_Pool";
			sectionsPool = sectionPoolObject.AddComponent<ObjectPool>();
			sectionsPool.Init(sectionPrefabs, true);
			sectionsPoolTheme = ThemeInfo.currentIndex;
		}

		// The rules map state flag names to bit flags, so the theme's and the extra states' bits
		// combine with OR.
		int logicState = rules.GetLogicState(ThemeInfo.current.stateFlags);
		if (additionalState != null)
			logicState |= rules.GetLogicState(additionalState);
		sequence = new SequenceProducer(rules, axiom, rng, logicState);

		VertexBakeConfig.SaveAllBakes();
	}

	void OnDestroy()
	{
		// This returns live sections to the static pool, which would otherwise keep them active
		// with stale links.
		CleanUpScene();

		if (this == instance)
		{
			instance = null;
		}
	}

	private void Start()
	{
		GameObject startGo = GameObject.Find("StartSection");
		WorldSection startSection = startGo != null ? startGo.GetComponent<WorldSection>() : null;
		if (startSection == null)
			return;

		// The start section becomes the tail, so the first AddSection chains onto its end point.
		lastSection = startSection;
	}

	public void StartBuild(Transform target)
	{
		this.target = target;

		WorldSection startSection = lastSection;
		// The start section consumes the first rng value. Every Generate call draws in chain
		// order, so one seed reproduces the whole track.
		startSection.Generate(rng.Next());

		float z = target.position.z;

		// AddSection can return without appending when the pool yields nothing for a symbol, so at
		// most 40 attempts are made.
		int failCatch = 0;
		while ((int)(lastSection.endPoint.position.z - z) < minDistanceFromEnd 
			&& failCatch++ < 40)
		{
			AddSection();
		}

		firstSection = startSection.next;
	}

	private void AddSection()
	{
		int modeFlags;
		string next = sequence.GetNextSymbol(out modeFlags);

		bool reverse = false;
		// A leading '-' marks a reversed section. For example, "-A" takes "A" from the pool and
		// places it rotated.
		if (next[0] == '-')
		{
			next = next.Substring(1);
			reverse = true;
		}

		GameObject go = sectionsPool.GetObject(next);
		if (go == null)
			return;

		WorldSection worldSection = go.GetComponent<WorldSection>();
		worldSection.modeFlags = modeFlags;

		stepCount += worldSection.sectionSteps;

		// Listeners receive the section before it is positioned, linked and activated.
		if (onWorldSectionAdded != null)
		{
			onWorldSectionAdded(worldSection);
		}

		// Subtracting sectionZOffset pulls the new section back along z, overlapping the previous
		// one by that amount.
		Vector3 pos = lastSection.GetEndPoint().position
						- Vector3.forward * sectionZOffset;
		if (reverse)
		{
			// With a 180-degree y rotation, local (x,y,z) maps to (-x,y,-z). For an end point at
			// local (1,0,10) and pos (0,0,50), the root goes to (1,0,60), which puts the end point
			// exactly at pos.
			Vector3 lp = worldSection.endPoint.localPosition;
			worldSection.xForm.position = pos - new Vector3(-lp.x, lp.y, -lp.z);
			worldSection.xForm.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
		}
		else
		{
			// Unrotated, the section's start point lands on the joint.
			worldSection.xForm.position = pos - worldSection.startPoint.localPosition;
			worldSection.xForm.localRotation = Quaternion.identity;
		}
		worldSection.reversed = reverse;
		
		worldSection.previous = lastSection;
		lastSection.next = worldSection;
		lastSection = worldSection;

		go.SetActive(true);

		// The section is generated after activation with the next rng value, so the order of draws
		// matters for replay.
		worldSection.Generate(rng.Next());
	}

	public void UpdateSections()
	{
		float z = target.position.z;
		int dis;
		// Each call appends and releases at most one section, spreading the work over frames.
		dis = (int)(lastSection.GetEndPoint().position.z - z);
		if (dis < minDistanceFromEnd)
		{
			AddSection();
		}

		// Example: first end point at z 50 and target at 171 give 121, which exceeds 120, so that
		// section is released and its successor becomes the head.
		if (z - firstSection.GetEndPoint().position.z > minDistanceFromStart)
		{
			WorldSection nextS = firstSection.next;
			firstSection.gameObject.SetActive(false);
			firstSection.TearDown();
			firstSection.next = null;
			nextS.previous = null;
			sectionsPool.ReleaseObject(firstSection.gameObject);
			firstSection = nextS;
		}
	}

	private void Update()
	{
		if (target == null)
			return;

		UpdateSections();
	}

	public WorldSection GetFirstSection()
	{
		return firstSection;
	}

	public WorldSection GetLastSection()
	{
		return lastSection;
	}

	public void ForEachActiveSection(Action<WorldSection> action)
	{
		// The walk starts at firstSection, so the start section is not visited.
		for (WorldSection worldSection = firstSection; worldSection != null; worldSection = worldSection.next)
		{
			action(worldSection);
		}
	}

	public void LogCounts()
	{
		sectionsPool.LogCounts("sectionsPoolCounts");
		propsPool.LogCounts("propsPoolCounts");
	}

	private static void LoadRules()
	{
		rules = GenerationRules.FromResource(Global.ResourceRoot + "/rules", rulesHash);
	}

	private static void LoadPropRules()
    {
		prop_rules = GenerationRules.FromResource(Global.ResourceRoot + "/prop_rules", propRulesHash);
		// The prop logic state is taken from the theme that is current when the rules load.
		propRulesState = prop_rules.GetLogicState(ThemeInfo.current.stateFlags);
	}

	public static GenerationRules GetRules()
	{
		return rules;
	}

	public static GenerationRules GetPropRules()
	{
		return prop_rules;
	}

	public static int GetPropRulesStateForTheme()
	{
		return propRulesState;
	}

	public WorldSection GetSectionAtWorldZ(float z)
	{
		// Returns the first section whose end point lies beyond z, and the last section if none
		// does. Example: ends at 40 and 80 with z 50 give the second section.
		for (WorldSection worldSection = firstSection; worldSection != lastSection; worldSection = worldSection.next)
			if (worldSection.GetEndPoint().position.z > z)
				return worldSection;
		return lastSection;
	}
}

////////////////////////////////////////////////////////////////////////////
// Used for the replay system: the seed and rules hashes are stored with a
// recording so that playback can check whether matching rules can be loaded.
//
public class WorldBuilderRecordingInfo
{
    /// <summary>
    /// Written first as a ushort, so Read can choose a layout.
    /// </summary>
    private const int SAVE_FILE_VERSION = 1;

	public int		seed;
	public string	rulesHash;
	public string	propRulesHash;

	public WorldBuilderRecordingInfo()
	{
	}

	private void SetInfo(string rulesHash, string propRulesHash)
	{
		this.rulesHash		= rulesHash;
		this.propRulesHash	= propRulesHash;
	}

	public void Read(BinaryReader bin)
	{
		// Only version 1 is read. Any other value reads nothing further and leaves the fields as
		// they were.
		int fileVersion = bin.ReadUInt16();
		switch (fileVersion)
		{
			case 1:
				ReadV1(bin);
                break;
        }
    }
	private void ReadV1(BinaryReader bin)
	{
		seed			= bin.ReadInt32();
		rulesHash		= bin.ReadString();
		propRulesHash	= bin.ReadString();
	}

	public void Write(BinaryWriter bin)
	{
		// The field order must match ReadV1: seed, then the two hashes.
		bin.Write((ushort)SAVE_FILE_VERSION);
		
		bin.Write(seed);
		bin.Write(rulesHash);
		bin.Write(propRulesHash);
	}

	/// <summary>
	/// A hash passes if it matches the hash of the local file, or otherwise if cached rules exist
	/// for it.
	/// </summary>
	private bool GetHashValid(string path, string hash)
    {
		GenerationRules.GetContentsAndHashOfFile(path, out string contents, out string localHash);
		if (!DraranorString.Compare(hash, localHash))
		{
			if (GenerationRules.GetContentsOfCachedRules(out string cachedContents, hash))
			{
				return true;
			}
			return false;
		}
		return true;
    }

	public bool VerifyRulesCanLoad()
    {
		// The prop rules are checked only when the main rules pass, and both must pass.
		if (GetHashValid(Global.ResourceRoot + "/rules", rulesHash))
		{
            return GetHashValid(Global.ResourceRoot + "/prop_rules", propRulesHash);
		}
		return false;
    }
}
