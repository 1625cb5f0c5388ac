using UnityEngine;

/// <summary>
/// Slows down or speeds up time after a crash while a time control button is held.
/// </summary>
public class TimeScaleController : MonoBehaviour
{
	public static TimeScaleController instance;

	public float slowScale = 0.25f;
	public float fastScale = 2f;

	bool slowHeld;
	bool fastHeld;

	void Awake()
	{
		instance = this;
	}

	void OnDisable()
	{
		slowHeld = fastHeld = false;
		Apply();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void SlowButtonDown() { slowHeld = true; Apply(); }
	public void SlowButtonUp() { slowHeld = false; Apply(); }
	public void FastButtonDown() { fastHeld = true; Apply(); }
	public void FastButtonUp() { fastHeld = false; Apply(); }

	/// <summary>
	/// Slow wins over fast; nothing held is normal time.
	/// </summary>
	void Apply()
	{
		Time.timeScale = slowHeld ? slowScale : fastHeld ? fastScale : 1f;
	}
}
