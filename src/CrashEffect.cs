using UnityEngine;

public class CrashEffect : MonoBehaviour
{
	/// <summary>A costume's special crash effect; the values 1 to 4 index the costume screen's notes.</summary>
	public enum Effect
	{
		None,
		Hamster,
		Gravity,
		Rocket,
		Bomb
	}
}
