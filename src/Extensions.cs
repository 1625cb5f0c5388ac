using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Small helpers for finding components, wiring buttons and handling child lists.
/// </summary>
public static class Extensions
{
	/// <summary>
	/// The component of type T on this object, or on the child at path (a/b/c) when one is given.
	/// </summary>
	public static T Get<T>(this Component component, string path = null) where T : Component
	{
		Transform t = string.IsNullOrEmpty(path) ? component.transform : component.transform.Find(path);
		return t.GetComponent<T>();
	}

	public static T Get<T>(this GameObject gameObject, string path = null) where T : Component
	{
		return gameObject.transform.Get<T>(path);
	}

	/// <summary>
	/// Makes action the button's only click listener.
	/// </summary>
	public static void Set(this Button button, UnityAction action)
	{
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(action);
	}

	public static Transform[] GetChildren(this Transform transform)
	{
		Transform[] children = new Transform[transform.childCount];
		for (int i = 0; i < children.Length; i++)
			children[i] = transform.GetChild(i);
		return children;
	}

	public static GameObject[] GetChildren(this GameObject gameObject)
	{
		GameObject[] children = new GameObject[gameObject.transform.childCount];
		for (int i = 0; i < children.Length; i++)
			children[i] = gameObject.transform.GetChild(i).gameObject;
		return children;
	}

	/// <summary>
	/// Activates the object at index and deactivates every other one.
	/// </summary>
	public static void EnableOnly(this GameObject[] objects, int index)
	{
		for (int i = 0; i < objects.Length; i++)
			objects[i].SetActive(i == index);
	}

	public static T First<T>(this T[] array)
	{
		return array[0];
	}

	/// <summary>
	/// Moves the content along the scroll view's enabled axes so the world position sits at the
	/// centre of the viewport.
	/// </summary>
	public static void CenterOn(this ScrollRect scrollRect, Vector3 position)
	{
		Transform view = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform;
		Vector3 delta = view.position - position;
		if (!scrollRect.horizontal) delta.x = 0;
		if (!scrollRect.vertical) delta.y = 0;
		delta.z = 0;
		scrollRect.content.position += delta;
	}
}
