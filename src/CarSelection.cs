using UnityEngine;

/// <summary>
/// The vehicle on the garage plinth: loads the chosen vehicle's model from its bundle and shows
/// the effects around it while the vehicle screen is open.
/// </summary>
public class CarSelection : MonoBehaviour
{
	public GameObject[] fx;

	GameObject model;
	int shownIndex = -1;

	public void SetCar(int index)
	{
		if (index == shownIndex)
			return;
		if (model != null)
			Destroy(model);
		model = Instantiate(BrakesBundleManager.LoadVehiclePrefabSync(VehicleInfoSet.instance.GetData(index)), transform);
		shownIndex = index;
	}

	public void SetFXActive(bool active)
	{
		for (int i = 0; i < fx.Length; i++)
			fx[i].SetActive(active);
	}
}
