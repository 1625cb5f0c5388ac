using UnityEngine;

/// <summary>
/// Stands in for the engine's physics and the vehicle controller, which are not in this project:
/// while a run is on and the crash screen is not showing, the player's vehicle moves forward along
/// the road at a steady speed through its Rigidbody velocity, and the run's travelled distance grows
/// by what it covers. While a replay is watched the recording moves the vehicle and no distance is
/// added. The crash itself is the crash screen being shown.
/// </summary>
public class DriveStandIn : MonoBehaviour
{
	public float speed = 20f;
	public GameObject crashScreen;

	Rigidbody rBody;

	void Awake()
	{
		rBody = GetComponent<Rigidbody>();
	}

	void FixedUpdate()
	{
		if (!GameManager.gameStarted || BrakesReplayManager.PlayingReplay())
			return;
		bool driving = !GameManager.gameOver && !crashScreen.activeInHierarchy;
		rBody.velocity = driving ? Vector3.forward * speed : Vector3.zero;
		if (!driving)
			return;
		Vector3 step = rBody.velocity * Time.fixedDeltaTime;
		rBody.MovePosition(rBody.position + step);
		GameData.travelledDistance += step.magnitude;
	}
}
