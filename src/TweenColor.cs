using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves its graphic's colour between `from` and `to` and back, one way every `duration` seconds
/// of real time, while enabled.
/// </summary>
public class TweenColor : MonoBehaviour
{
	public Color from = Color.white;
	public Color to = new Color(1, 1, 1, 0);
	public float duration = 1f;

	Graphic graphic;
	float time;

	void Awake()
	{
		graphic = GetComponent<Graphic>();
	}

	void OnEnable()
	{
		time = 0;
	}

	void Update()
	{
		time += Time.unscaledDeltaTime;
		graphic.color = Color.Lerp(from, to, Mathf.PingPong(time / duration, 1));
	}
}
