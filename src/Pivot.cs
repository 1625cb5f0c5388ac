using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A plinth the player spins by dragging while it is interactable; RotateTo turns it to given
/// angles over a time.
/// </summary>
public class Pivot : MonoBehaviour, IDragHandler
{
	public bool interactable;
	/// <summary>Degrees per pixel dragged.</summary>
	public float dragSpeed = 0.5f;

	Vector3 fromAngles, toAngles;
	float duration, elapsed = -1;

	public void OnDrag(PointerEventData e)
	{
		if (!interactable)
			return;
		elapsed = -1;
		Vector3 angles = transform.eulerAngles;
		angles.y -= e.delta.x * dragSpeed;
		transform.eulerAngles = angles;
	}

	/// <summary>Turns to angles (x and y, in degrees) over time seconds.</summary>
	public void RotateTo(Vector2 angles, float time)
	{
		fromAngles = transform.eulerAngles;
		toAngles = new Vector3(angles.x, angles.y, fromAngles.z);
		duration = time;
		elapsed = 0;
	}

	void Update()
	{
		if (elapsed < 0)
			return;
		elapsed += Time.deltaTime;
		float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
		transform.eulerAngles = new Vector3(Mathf.LerpAngle(fromAngles.x, toAngles.x, t), Mathf.LerpAngle(fromAngles.y, toAngles.y, t), fromAngles.z);
		if (t >= 1)
			elapsed = -1;
	}
}
