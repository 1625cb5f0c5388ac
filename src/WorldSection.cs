/*
 * A stretch of world between its StartPoint and EndPoint children. Awake or OnEnable measures the
 * stretch, then generates its rule props and bakes lighting. Baking merges the renderers under the
 * Meshes, Bumps, Road and Animated child groups into lit meshes per bake group, split along z.
 * These meshes are cached in the WorldBuilder bake config under the theme and section name and
 * drawn by new Bake_N children. TryRegenerate rebuilds those children from the cache alone.
 * Generate and TearDown drain queued callbacks, sharing one seeded Random between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class WorldSection : MonoBehaviour {

  /// <summary>
  /// The span of z each baked mesh covers. Example: orders from 0 to 320 give ceil(320 / 150) = 3
  /// meshes.
  /// </summary>
  public static float zSplitDistance = 150.0f;

  [NonSerialized] public Transform xForm;
  [NonSerialized] public Transform startPoint;
  [NonSerialized] public Transform endPoint;
  [NonSerialized] public float sectionLength;
  /// <summary>
  /// The local z distance, rounded and then halved by integer division. Example: a distance of 31
  /// gives 31 / 2 = 15.
  /// </summary>
  [NonSerialized] public int sectionSteps;

  /// <summary>
  /// When set, GetStartPoint and GetEndPoint swap the two children.
  /// </summary>
  [NonSerialized] public bool reversed;
  [NonSerialized] public int modeFlags;

  [NonSerialized] public WorldSection previous;
  [NonSerialized] public WorldSection next;

  /// <summary>
  /// Null before Generate and after TearDown. While it is non-null, OnGenerate runs callbacks at
  /// once instead of queuing them.
  /// </summary>
  private System.Random rng;

  private Queue<Action<System.Random>> generateQueue = new Queue<Action<System.Random>>();
  private Queue<Action> teardownQueue = new Queue<Action>();

  /// <summary>
  /// These two flags make rule prop generation and baking run once, unless BakeLighting is forced.
  /// </summary>
  private bool rulePropsGenerated = false;
  private bool lightingBaked = false;

  public Transform GetStartPoint() {
    return (reversed) ? endPoint : startPoint;
  }

  public Transform GetEndPoint() {
    return (reversed) ? startPoint : endPoint;
  }
  
  /// <summary>
  /// Does nothing when the theme's flags map to 0. Otherwise it rebakes the meshes in the Meshes,
  /// Bumps and Road groups only, unlike BakeLighting, which also takes Animated.
  /// </summary>
  void Reskin() {
    var skin = ThemeInfo.current.stateFlags;
    int flags = VertexFilter.GetFlags(skin);
    if (flags == 0)
      return;

    for (var i=0; i<xForm.childCount; ++i) {
      var group = xForm.GetChild(i);
      var groupName = group.name;

      if (!(DraranorString.StartsWith(groupName, "Meshes") || 
            DraranorString.StartsWith(groupName, "Bumps") ||
            DraranorString.StartsWith(groupName, "Road")))
        continue;

      var meshFilters = group.GetComponentsInChildren<MeshFilter>();
      foreach (var meshFilter in meshFilters) {
        VertexFilter.RebakeMesh(meshFilter, flags);
      }
    }
  }

  /// <summary>
  /// Called with this section at the end of each Generate, when a handler is set.
  /// </summary>
  public static Action<WorldSection> AddScoreMarker;

  /// <summary>
  /// Both Awake and OnEnable call this; the xForm check means only the first call does any work. A
  /// missing StartPoint or EndPoint child makes the position reads throw.
  /// </summary>
  protected virtual void Setup() {
    if (xForm != null)
      return;

    xForm = transform;

    startPoint = xForm.Find("StartPoint");
    endPoint = xForm.Find("EndPoint");

    sectionLength = (endPoint.position - startPoint.position).magnitude;
    sectionSteps = Mathf.RoundToInt(endPoint.localPosition.z - startPoint.localPosition.z) / 2;

    // Props are generated first so that their renderers exist when the bake collects them.
    GenerateRuleProps();
    BakeLighting();
  }

  void GenerateRuleProps() {
    if (rulePropsGenerated)
      return;

    rulePropsGenerated = true;
    var rps = GetComponentsInChildren<RuleProp>(true);
    foreach(var rp in rps) {
      rp.Generate();
    }
  }

  /// <summary>
  /// Returns early without a WorldBuilder and leaves lightingBaked false, so the call from Start
  /// can still bake later. When forceRebake is set, it skips the cache and refills any cached
  /// meshes in place.
  /// </summary>
  public void BakeLighting(bool forceRebake=false) {
    if (WorldBuilder.instance == null || (lightingBaked && !forceRebake))
      return;
    
    lightingBaked = true;

    GenerateRuleProps();

    var bakeConfig = WorldBuilder.instance.bakeConfig;
    var bakedMeshes = new Mesh[bakeConfig.bakeGroups.Length][];

    var worldToLocal = Matrix4x4.identity;
    List<float>[] meshOrders = null;
    List<CombineInstance>[] combines = null;

    string parentName = gameObject.name;
    // Drops the 7-character "(Clone)" suffix, so an instance shares the cache entry of its prefab
    // name. Example: "Section(Clone)" becomes "Section".
    if (DraranorString.EndsWith(parentName, "(Clone)"))
      parentName = parentName.Substring(0,parentName.Length-7);

    bool hasMeshInfo = true;
    for (int i=0; i<bakeConfig.bakeGroups.Length; ++i) {
      var bakeGroup = bakeConfig.bakeGroups[i];

      var meshName = parentName + "." + bakeGroup.target.material.name;
      bool hasSectionMesh = bakeConfig.TryGetMeshes(ThemeInfo.current.name,meshName,out bakedMeshes[i]);
      // Stays true only if every bake group was found in the cache; one miss makes it false for
      // good.
      hasMeshInfo = hasMeshInfo ? hasSectionMesh : false;
    }

    bool canUseCachedMesh = hasMeshInfo && !forceRebake;
    if (!canUseCachedMesh) {
      // Combined meshes are built in section-local space, which matches the Bake_N children placed
      // at local zero.
      worldToLocal = transform.worldToLocalMatrix;

      meshOrders = new List<float>[bakeConfig.bakeGroups.Length];
      combines = new List<CombineInstance>[bakeConfig.bakeGroups.Length];
      for (int i=0; i<combines.Length; ++i) {
        meshOrders[i] = new List<float>();
        combines[i] = new List<CombineInstance>();
      }
    }

    for(int e=0; e<xForm.childCount; ++e) {
      var group = xForm.GetChild(e);
      var groupName = group.name;

      if (!(DraranorString.StartsWith(groupName, "Meshes") || 
            DraranorString.StartsWith(groupName, "Bumps") ||
            DraranorString.StartsWith(groupName, "Road") ||
            DraranorString.StartsWith(groupName, "Animated")))
        continue;

      foreach(var rp in group.GetComponentsInChildren<RuleProp>(true)) {
        rp.isBaked = true;
      }

      // Renderers on inactive objects are included only in a forced rebake.
      foreach(var mr in group.GetComponentsInChildren<MeshRenderer>(forceRebake)) {
        if (mr == null)
          continue;
        
        int pass, subMeshIndex;
        bakeConfig.GetBakeSource(mr.sharedMaterial, out pass, out subMeshIndex);
        // A negative pass means no bake group takes this material, so the renderer stays as it is.
        if (pass < 0)
          continue;

        // Disabled even when the cache is used, because the baked mesh draws it instead.
        mr.enabled = false;

        if (canUseCachedMesh)
          continue;

        var mf = mr.GetComponent<MeshFilter>();
        var ci = new CombineInstance();

        ci.mesh = mf.sharedMesh;
        ci.transform = worldToLocal * mf.transform.localToWorldMatrix;
        ci.subMeshIndex = subMeshIndex;

        float order;
        {
          var m = ci.transform;
          var b = ci.mesh.bounds;

          var extents = m.MultiplyVector(b.extents);
          var zExtent = Mathf.Abs(extents.z);

          var p = ci.transform.MultiplyPoint3x4(ci.mesh.bounds.center);

          // The sort key is the instance's far z edge: the center's z plus the absolute
          // transformed z extent. Example: a center z of 40 and an extent of 5 give 45.
          order = p.z + zExtent;
        }


        meshOrders[pass].Add(order);
        combines[pass].Add(ci);
      }
    }


    if (!canUseCachedMesh) {
      var lightParams = new LightBakeParams();
      // The ambient comes from the current settings; the light direction and color come from the
      // theme's override or from the WorldBuilder bake light.
      lightParams.UseCurrentAmbient();

      var curTheme = ThemeInfo.current;
      if (curTheme.overrideLighting) {
        lightParams.lightDir = (Quaternion.Euler(curTheme.lightRotation) * -Vector3.forward);
        lightParams.lightColor = curTheme.lightColor * curTheme.lightIntensity;
      } else {
        lightParams.lightDir = -WorldBuilder.instance.bakeLight.transform.forward;
        lightParams.lightColor = Color.white * 1.03f;
      }

      int siteFlags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);

      for (int  bgIdx=0; bgIdx<bakeConfig.bakeGroups.Length; ++bgIdx) {
        var bakeGroup = bakeConfig.bakeGroups[bgIdx];
        var meshName = parentName + "." + bakeGroup.target.material.name;

        // A group with no instances is still recorded, with null meshes, under its name.
        if (combines[bgIdx].Count <= 0) {
          bakeConfig.AddMeshes(ThemeInfo.current.name,meshName,null,null);
          continue;
        }

        var outFormat = bakeGroup.GetOutputChannels();

        // sort by order
        var ordersArray = meshOrders[bgIdx].ToArray();
        var combArray = combines[bgIdx].ToArray();
        // Sorts the instances by ascending order value, so each split holds a contiguous z range.
        Array.Sort(ordersArray,combArray);

        // generate LOD(s)
        float zMin = ordersArray[0];
        float zMax = ordersArray[ordersArray.Length-1];
        // float.Epsilon makes the count at least 1 when every order is equal, since ceil(epsilon)
        // = 1.
        int numMeshes = Mathf.CeilToInt(float.Epsilon + (zMax - zMin) / zSplitDistance);
        // A forced rebake refills the cached meshes in place, so it makes no more splits than they hold.
        if (bakedMeshes[bgIdx] != null)
          numMeshes = Mathf.Min(numMeshes, bakedMeshes[bgIdx].Length);
        // Ceiling division. Example: 10 instances over 3 meshes give 4 per mesh, which splits as
        // 4, 4 and 2.
        int combinesPerMesh = (combines[bgIdx].Count + numMeshes - 1) / numMeshes;

        if (bakedMeshes[bgIdx] == null) {
          bakedMeshes[bgIdx] = new Mesh[numMeshes];
        }

        var filteredRenders = (numMeshes > 0) ? (new VertexFilteredMeshInfo[numMeshes]) : null;

        for(int i=0; i<numMeshes; ++i) {
          // Splits past the last instance are empty.
          int offset = Mathf.Min(i * combinesPerMesh, combines[bgIdx].Count);

          // combine
          var setCombines = new CombineInstance[Mathf.Min((i+1)*combinesPerMesh,combines[bgIdx].Count)-offset];

          Array.Copy(combArray,offset,setCombines,0,setCombines.Length);
          filteredRenders[i] = VertexFilter.BakeMesh(
            setCombines,bakeGroup.sources,outFormat,siteFlags,lightParams);

          string currentMeshName = meshName + "_" + i;
          if(filteredRenders[i] != null) {
            filteredRenders[i].name = currentMeshName;

            // The existing Mesh is cleared and refilled, so Bake_N renderers that already
            // reference it show the new data.
            if (bakedMeshes[bgIdx][i] != null) {
              bakedMeshes[bgIdx][i].Clear(false);
              filteredRenders[i].Apply(bakedMeshes[bgIdx][i],true);
            } else {
              bakedMeshes[bgIdx][i] = filteredRenders[i].ToMesh(true);
            }
          }
        }
        
        // Stored only when the cache did not already hold every group.
        if (!hasMeshInfo)
          bakeConfig.AddMeshes(ThemeInfo.current.name,meshName,filteredRenders,bakedMeshes[bgIdx]);
      }
    }

    // Try setup final bakes
    if (transform.Find("Bake_0"))
      return;

    // Reached only when no Bake_0 child exists. Indices continue across groups: groups of 3 and 2
    // meshes give Bake_0 through Bake_4.
    int bakeIdx = 0;
    for (int i=0; i<bakeConfig.bakeGroups.Length; ++i) {
      var bakeGroup = bakeConfig.bakeGroups[i];
      var mat = bakeGroup.target.material;

      if (bakedMeshes[i] == null)
        continue;

      for(int s=0; s<bakedMeshes[i].Length; ++s) {
        SetupBakedMeshRenderer(bakedMeshes[i][s],mat,"Bake_"+(bakeIdx++));
      }
    }
  }

  /// <summary>
  /// Creates a child at the section origin that draws one baked mesh. Shadows and light and
  /// reflection probes are turned off on it.
  /// </summary>
  GameObject SetupBakedMeshRenderer(Mesh mesh, Material renderMaterial, string name) {
    var buildObj = new GameObject(name);

    var meshFilter = buildObj.AddComponent<MeshFilter>();
    meshFilter.mesh = mesh;

    buildObj.transform.SetParent(transform, false);
    buildObj.transform.localPosition = Vector3.zero;

    var meshRenderer = buildObj.AddComponent<MeshRenderer>();
    meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
    meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

    meshRenderer.sharedMaterial = renderMaterial;
    
    return buildObj;
  }

  /// <summary>
  /// Tears down every rule prop and destroys Bake_0, Bake_1 and so on up to the first missing
  /// index. lightingBaked stays set, so a plain BakeLighting call will not bake again.
  /// </summary>
  public void ThemeTearDown() {
    var rp = GetComponentsInChildren<RuleProp>(true);
    foreach(var r in rp) {
      r.TearDown();
    }

    int bakeIdx = 0;
    for(;;) {
      var bake = transform.Find("Bake_"+(bakeIdx++));
      if (bake == null)
        break;

      Destroy(bake.gameObject);
    }
  }

  /// <summary>
  /// Returns false, with nothing changed, if any bake group is missing from the cache for the
  /// current theme. Otherwise it regenerates the rule props, hides the renderers they cover and
  /// replaces the Bake_N children with the cached meshes.
  /// </summary>
  public bool TryRegenerate() {
    var bakeConfig = WorldBuilder.instance.bakeConfig;
    
    var bakedMeshes = new Mesh[bakeConfig.bakeGroups.Length][];
    string parentName = gameObject.name;

     if (DraranorString.EndsWith(parentName, "(Clone)"))
      parentName = parentName.Substring(0,parentName.Length-7);

    for (int i=0; i<bakeConfig.bakeGroups.Length; ++i) {
      var bakeGroup = bakeConfig.bakeGroups[i];

      var meshName = parentName + "." + bakeGroup.target.material.name;
      if (!bakeConfig.TryGetMeshes(ThemeInfo.current.name,meshName,out bakedMeshes[i]))
        return false;
    }

    var rp = GetComponentsInChildren<RuleProp>(true);
    foreach(var r in rp) {
      r.TearDown();
      r.Generate();

      if (!r.isBaked)
        continue;

      // Unlike BakeLighting, only renderers on active objects are found here.
      foreach(var mr in r.GetComponentsInChildren<MeshRenderer>()) {
        if (mr == null)
          continue;
        
        int pass, subMeshIndex;
        bakeConfig.GetBakeSource(mr.sharedMaterial, out pass, out subMeshIndex);
        if (pass < 0)
          continue;

        mr.enabled = false;
      }
    }

    int bakeIdx = 0;
    for(;;) {
      var bake = transform.Find("Bake_"+(bakeIdx++));
      if (bake == null)
        break;

      // Destroy takes effect at the end of the frame, so the old Bake_N objects exist alongside
      // the new ones with the same names until then.
      Destroy(bake.gameObject);
    }

    bakeIdx = 0;
    for (int i=0; i<bakeConfig.bakeGroups.Length; ++i) {
      var bakeGroup = bakeConfig.bakeGroups[i];
      var mat = bakeGroup.target.material;

      if (bakedMeshes[i] == null)
        continue;

      for(int s=0; s<bakedMeshes[i].Length; ++s) {
        SetupBakedMeshRenderer(bakedMeshes[i][s],mat,"Bake_"+(bakeIdx++));
      }
    }

    return true;
  }

  void Awake() {
    Setup();
  }

  void OnEnable() {
    Setup();
  }

  /// <summary>
  /// Retries the bake in case WorldBuilder did not exist yet during Awake.
  /// </summary>
  void Start() {
    BakeLighting(false);
  }

  /// <summary>
  /// Before Generate, the callback is queued; afterwards, it runs at once with the same Random.
  /// </summary>
  public void OnGenerate(Action<System.Random> callback) {
    if (rng != null)
      callback(rng);
    else
      generateQueue.Enqueue(callback);
  }

  /// <summary>
  /// The callback runs once at the next TearDown and is then dropped.
  /// </summary>
  public virtual void OnTearDown(Action callback) {
    teardownQueue.Enqueue(callback);
  }

  public virtual void Generate(int seed) {
    System.Random rng = new System.Random(seed);

    // Runs in queue order, so the same seed hands each callback the same random sequence.
    // Callbacks queued during the drain also run here, because rng is still null at that point.
    while (generateQueue.Count > 0) {
      generateQueue.Dequeue()(rng);
    }

    this.rng = rng;

    if (AddScoreMarker != null)
      AddScoreMarker(this);
  }

  /// <summary>
  /// Clears rng, so later OnGenerate calls queue again. Callbacks that already ran are not
  /// re-queued, so they do not run on the next Generate.
  /// </summary>
  public virtual void TearDown() {
    while(teardownQueue.Count > 0) {
      teardownQueue.Dequeue()();
    }

    rng = null;
  }
}
