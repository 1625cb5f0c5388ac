using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen fade over the game scene: its Image's alpha is the fade level (1 covers the screen).
/// </summary>
public class Fader : MonoBehaviour
{
	public static Fader instance;

	Image image;
	Coroutine fading;

	void Awake()
	{
		instance = this;
		image = GetComponent<Image>();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Covers the screen over the duration (real time when unscaled), then calls back. Yieldable.
	/// </summary>
	public Coroutine FadeOut(float duration, bool unscaled, Action onComplete = null)
	{
		return Fade(1f, duration, unscaled, onComplete);
	}

	/// <summary>
	/// Uncovers the screen over the duration, then calls back. Yieldable.
	/// </summary>
	public Coroutine FadeIn(float duration, bool unscaled, Action onComplete = null)
	{
		return Fade(0f, duration, unscaled, onComplete);
	}

	public void SetFadeLevel(float level)
	{
		if (fading != null)
			StopCoroutine(fading);
		fading = null;
		SetAlpha(level);
	}

	Coroutine Fade(float target, float duration, bool unscaled, Action onComplete)
	{
		if (fading != null)
			StopCoroutine(fading);
		fading = StartCoroutine(FadeTo(target, duration, unscaled, onComplete));
		return fading;
	}

	IEnumerator FadeTo(float target, float duration, bool unscaled, Action onComplete)
	{
		float from = image.color.a;
		float time = 0f;
		while (time < duration)
		{
			yield return null;
			time += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
			SetAlpha(Mathf.Lerp(from, target, time / duration));
		}
		SetAlpha(target);
		if (onComplete != null)
			onComplete();
	}

	void SetAlpha(float alpha)
	{
		Color color = image.color;
		color.a = alpha;
		image.color = color;
	}
}
