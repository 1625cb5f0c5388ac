using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A panel whose images and texts are filled together from one list of values, in the order the
/// graphics were added: a Sprite for an Image, a string for a Text.
/// </summary>
public class FilledGraphicItem
{
	public Transform transform;
	List<Graphic> graphics = new List<Graphic>();

	public bool active { get { return transform.gameObject.activeSelf; } }

	public FilledGraphicItem(Transform root)
	{
		transform = root;
	}

	public void AddGraphic(Graphic graphic)
	{
		graphics.Add(graphic);
	}

	public void FillGraphics(object[] data)
	{
		for (int i = 0; i < data.Length; i++)
		{
			Image image = graphics[i] as Image;
			if (image != null)
				image.sprite = data[i] as Sprite;
			else
				((Text)graphics[i]).text = data[i] as string;
		}
	}

	public void SetActive(bool on)
	{
		transform.gameObject.SetActive(on);
	}
}
