using System;
using UnityEngine;

/// <summary>
/// A place in a section where a prop is chosen by the prop rules: its rule is expanded for the
/// current theme's state with a Random of its own seed, and the first name yielded is taken from
/// the WorldBuilder's prop pool and placed here ('-' in front: turned 180 degrees). The same seed
/// and theme always give the same prop, so every instance of a section bakes alike.
/// </summary>
public class RuleProp : MonoBehaviour
{
	public string rule;
	public int seed;
	/// <summary>Set when the section's bake holds this prop's meshes, so its renderers stay hidden.</summary>
	[NonSerialized] public bool isBaked;

	private GameObject prop;

	public void Generate()
	{
		if (prop != null || WorldBuilder.instance == null)
			return;

		SequenceProducer producer = new SequenceProducer(WorldBuilder.GetPropRules(), rule,
			new System.Random(seed), WorldBuilder.GetPropRulesStateForTheme());
		int modeFlags;
		string propName = producer.GetNextSymbol(out modeFlags);
		if (propName == null)
			return;

		bool reverse = propName[0] == '-';
		if (reverse)
			propName = propName.Substring(1);

		prop = WorldBuilder.instance.GetProp(propName);
		if (prop == null)
			return;

		prop.transform.SetParent(transform, false);
		prop.transform.localPosition = Vector3.zero;
		prop.transform.localRotation = reverse ? Quaternion.Euler(0.0f, 180.0f, 0.0f) : Quaternion.identity;
		prop.SetActive(true);
	}

	public void TearDown()
	{
		if (prop == null)
			return;

		foreach (MeshRenderer mr in prop.GetComponentsInChildren<MeshRenderer>(true))
			mr.enabled = true;
		if (WorldBuilder.instance != null)
			WorldBuilder.instance.DespawnProp(prop);
		else
			Destroy(prop);
		prop = null;
	}
}
