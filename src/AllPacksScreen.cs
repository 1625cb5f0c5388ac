using UnityEngine;

/// <summary>
/// Entry point for opening a pack: screens register handleOpenPack to route pack requests, and
/// GoToPack shows a pack's contents on the pack screen.
/// </summary>
public class AllPacksScreen : MonoBehaviour
{
	public static AllPacksScreen instance;

	/// <summary>
	/// Set by the screen that is showing, which decides how a pack is opened from there.
	/// </summary>
	public static System.Action<string> handleOpenPack;

	public PackScreen packContentsScreen;

	/// <summary>
	/// The item count of the biggest pack, so the pack screen makes enough cells once.
	/// </summary>
	public int largestPack
	{
		get
		{
			int largest = 0;
			foreach (PurchasePacks.Pack pack in PurchasePacks.GetAllPacks())
				largest = Mathf.Max(largest, pack.productIDs.Length);
			return largest;
		}
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Opens the pack screen on the pack with that product id; an unknown id does nothing.
	/// </summary>
	public void GoToPack(string packID)
	{
		PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(packID);
		if (pack == null)
			return;

		packContentsScreen.gameObject.SetActive(true);
		packContentsScreen.Show(pack);
	}
}
