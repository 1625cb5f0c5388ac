using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps instances of a set of prefabs, by prefab name, as children of its own object so they can be
/// reused instead of instantiated and destroyed again. Objects are handed out inactive.
/// </summary>
public class ObjectPool : MonoBehaviour
{
	private Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	private Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();
	private Dictionary<string, int> created = new Dictionary<string, int>();
	private HashSet<GameObject> owned = new HashSet<GameObject>();

	public void Init(GameObject[] prefabList, bool prewarm)
	{
		Init(new GameObject[][] { prefabList }, prewarm);
	}

	/// <summary>
	/// Registers the prefabs (the first of a name wins); with prewarm, one instance of each is made
	/// now, so its set-up cost is paid before it is needed.
	/// </summary>
	public void Init(GameObject[][] prefabLists, bool prewarm)
	{
		foreach (GameObject[] list in prefabLists)
		{
			foreach (GameObject prefab in list)
			{
				if (prefab == null || prefabs.ContainsKey(prefab.name))
					continue;
				prefabs[prefab.name] = prefab;
				free[prefab.name] = new Stack<GameObject>();
				created[prefab.name] = 0;
				if (prewarm)
					free[prefab.name].Push(Create(prefab.name));
			}
		}
	}

	private GameObject Create(string name)
	{
		GameObject go = Instantiate(prefabs[name], transform);
		go.SetActive(false);
		created[name]++;
		owned.Add(go);
		return go;
	}

	public GameObject GetPrefab(string name)
	{
		GameObject prefab;
		prefabs.TryGetValue(name, out prefab);
		return prefab;
	}

	/// <summary>An inactive instance of the named prefab, or null when the pool has no such prefab.</summary>
	public GameObject GetObject(string name)
	{
		Stack<GameObject> stack;
		if (!free.TryGetValue(name, out stack))
			return null;
		return stack.Count > 0 ? stack.Pop() : Create(name);
	}

	/// <summary>
	/// Takes an instance back by its name without "(Clone)", also one made by an earlier pool of the
	/// same prefabs; one of no prefab here is destroyed.
	/// </summary>
	public void ReleaseObject(GameObject go)
	{
		string name = go.name;
		if (name.EndsWith("(Clone)"))
			name = name.Substring(0, name.Length - 7);

		Stack<GameObject> stack;
		if (!free.TryGetValue(name, out stack))
		{
			Destroy(go);
			return;
		}

		if (owned.Add(go))
			created[name]++;
		go.SetActive(false);
		go.transform.SetParent(transform, false);
		stack.Push(go);
	}

	public void LogCounts(string label)
	{
		StringBuilder text = new StringBuilder(label + ":");
		foreach (KeyValuePair<string, int> count in created)
			text.Append(" " + count.Key + " " + (count.Value - free[count.Key].Count) + "/" + count.Value);
		Debug.Log(text.ToString());
	}
}
