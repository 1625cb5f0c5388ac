using UnityEngine;

/// <summary>
/// Renderer stand-in: the game renders vehicles and costumed drivers into pictures here. Nothing
/// is drawn: the preview object only keeps the item, and each sprite is blank, named after it.
/// </summary>
public class ItemPreviewSystem : MonoBehaviour
{
	/// <summary>Costumes by driver (0, 1), then vehicles.</summary>
	public enum ItemType { Driver1, Driver2, Vehicle, Character = Driver1, Mechanic = Driver2 }

	static ItemPreviewSystem _instance;
	public static ItemPreviewSystem instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("ItemPreviewSystem");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<ItemPreviewSystem>();
			}
			return _instance;
		}
	}

	ItemPreviewObject preview;

	public ItemPreviewObject GetPreviewObject(ItemType type, int itemIndex, Material overrideMaterial = null)
	{
		if (preview == null)
		{
			preview = new GameObject("Preview").AddComponent<ItemPreviewObject>();
			preview.transform.SetParent(transform, false);
		}
		preview.type = type;
		preview.itemIndex = itemIndex;
		preview.overrideMaterial = overrideMaterial;
		return preview;
	}

	public Sprite CreateItemSprite(ItemType type, int itemIndex, int width = 256)
	{
		return CreateItemSprite(GetPreviewObject(type, itemIndex), width);
	}

	public Sprite CreateItemSprite(ItemPreviewObject preview, int width = 256)
	{
		Sprite sprite = Sprite.Create(new Texture2D(width, width), new Rect(0, 0, width, width), new Vector2(0.5f, 0.5f));
		sprite.name = preview.type + "." + preview.itemIndex;
		return sprite;
	}
}
