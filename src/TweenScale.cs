using UnityEngine;

/// <summary>
/// Scales its object from `from` to `to` over `duration` seconds of real time each time it is
/// enabled.
/// </summary>
public class TweenScale : MonoBehaviour
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.one;
	public float duration = 0.25f;

	float time;

	public bool isPlaying { get { return time < duration; } }

	void OnEnable()
	{
		time = 0;
		transform.localScale = from;
	}

	void Update()
	{
		if (!isPlaying) return;
		time += Time.unscaledDeltaTime;
		transform.localScale = Vector3.Lerp(from, to, time / duration);
	}
}
