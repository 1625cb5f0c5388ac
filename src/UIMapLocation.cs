using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One location on the world map: its button, label, lock, selection mark, icon and the road to
/// the next location, which fills along its points as the player progresses.
/// Locations are the children of the map's scroll content, in the order of the map's locations.
/// </summary>
public class UIMapLocation : MonoBehaviour
{
	/// <summary>
	/// Location icons still loading; the map waits for zero before it shows.
	/// </summary>
	public static int imagesLoading;

	/// <summary>
	/// The road to the next location; null on the last location, which has no Road child.
	/// </summary>
	public ProgressionLine progressionLine;

	Button button;
	Text label;
	GameObject lockedObj, selectedObj;

	/// <summary>
	/// The road as a line through the children of Road/Points, filled by the Road/Fill image.
	/// </summary>
	public class ProgressionLine
	{
		public GameObject gameObject;
		public float progress;
		Transform[] points;
		Image fill;

		public ProgressionLine(Transform root)
		{
			gameObject = root.gameObject;
			points = root.Find("Points").GetChildren();
			fill = root.Get<Image>("Fill");
		}

		/// <summary>
		/// World position of the filled end of the road.
		/// </summary>
		public Vector3 endPosition { get { return GetLinePositionAt(progress); } }

		public void SetProgress(float value)
		{
			progress = value;
			fill.fillAmount = value;
		}

		/// <summary>
		/// World position at a fraction (0..1) of the road's length.
		/// </summary>
		public Vector3 GetLinePositionAt(float position)
		{
			float length = 0;
			for (int i = 1; i < points.Length; i++)
				length += Vector3.Distance(points[i - 1].position, points[i].position);

			float left = length * Mathf.Clamp01(position);
			for (int i = 1; i < points.Length; i++)
			{
				float segment = Vector3.Distance(points[i - 1].position, points[i].position);
				if (left <= segment || i == points.Length - 1)
					return Vector3.Lerp(points[i - 1].position, points[i].position, segment > 0 ? left / segment : 0);
				left -= segment;
			}
			return points[0].position;
		}
	}

	/// <summary>
	/// Finds the parts, wires the tap and starts loading this location's icon.
	/// </summary>
	public void Initialize(Action onTap)
	{
		button = GetComponent<Button>();
		button.Set(() => onTap());
		label = this.Get<Text>("Label");
		lockedObj = transform.Find("Locked").gameObject;
		selectedObj = transform.Find("Selected").gameObject;
		Transform road = transform.Find("Road");
		progressionLine = road != null ? new ProgressionLine(road) : null;

		int index = Array.IndexOf(transform.parent.GetComponentsInChildren<UIMapLocation>(true), this);
		ThemeMapDatabase.MapLocation location = ThemeMapDatabase.instance.GetAllValidLocations()[index];
		Image icon = this.Get<Image>("Icon");
		imagesLoading++;
		location.LoadAssetsAsync(delegate {
			icon.sprite = location.iconSprite;
			imagesLoading--;
		});
	}

	/// <summary>
	/// Shows or hides the lock; an animated unlock shrinks the lock away first.
	/// </summary>
	public void SetLocked(bool locked, bool animated = false)
	{
		if (!locked && animated && lockedObj.activeSelf && gameObject.activeInHierarchy)
			StartCoroutine(AnimateUnlock());
		else
			lockedObj.SetActive(locked);
	}

	IEnumerator AnimateUnlock()
	{
		Transform lockTransform = lockedObj.transform;
		for (float t = 0; t < 1; t += Time.deltaTime / 0.25f)
		{
			lockTransform.localScale = Vector3.one * (1 - t);
			yield return null;
		}
		lockedObj.SetActive(false);
		lockTransform.localScale = Vector3.one;
	}

	/// <summary>
	/// Sets the label under the location; null hides it.
	/// </summary>
	public void SetLabel(string text)
	{
		label.gameObject.SetActive(text != null);
		label.text = text;
	}

	public void SetProgression(float progress)
	{
		progressionLine.SetProgress(progress);
	}

	public void SetSelected(bool selected)
	{
		selectedObj.SetActive(selected);
	}

	public void EnableRoads(bool enable)
	{
		if (progressionLine != null)
			progressionLine.gameObject.SetActive(enable);
	}

	public void EnableInteraction(bool enable)
	{
		button.interactable = enable;
	}
}
