using UnityEngine;

/// <summary>
/// A driver doll in the garage: wears the chosen costume, loaded from its bundle.
/// </summary>
public class Costume : MonoBehaviour
{
	GameObject model;
	int shownIndex = -1;

	public void SetCostume(int index)
	{
		if (index == shownIndex)
			return;
		if (model != null)
			Destroy(model);
		model = Instantiate(BrakesBundleManager.LoadCostumePrefabSync(CostumeInfoSet.instance.GetData(index)), transform);
		shownIndex = index;
	}
}
