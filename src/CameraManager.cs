using UnityEngine;

/// <summary>
/// The game scene's camera rig; its presence lets the crash screen take screenshots.
/// </summary>
public class CameraManager : MonoBehaviour
{
	public static CameraManager instance;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
}
