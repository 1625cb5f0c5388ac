using UnityEngine;

/// <summary>
/// Renderer stand-in: the item posed for a preview picture. Nothing is drawn here; it only keeps
/// which item it shows.
/// </summary>
public class ItemPreviewObject : MonoBehaviour
{
	public ItemPreviewSystem.ItemType type;
	public int itemIndex;
	public Material overrideMaterial;
}
