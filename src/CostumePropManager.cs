using UnityEngine;

/// <summary>
/// The props beside the garage's driver doll that show a costume's crash effect and trail.
/// </summary>
public class CostumePropManager : MonoBehaviour
{
	/// <summary>One per crash effect after None, in the enum's order.</summary>
	public GameObject[] effectProps;
	/// <summary>One per trail after None, in the enum's order.</summary>
	public GameObject[] trailProps;

	public void UpdateState(CrashEffect.Effect effect, CostumeItemInfo.ObjectTrail trail)
	{
		for (int i = 0; i < effectProps.Length; i++)
			effectProps[i].SetActive(i == (int)effect - 1);
		for (int i = 0; i < trailProps.Length; i++)
			trailProps[i].SetActive(i == (int)trail);
	}
}
