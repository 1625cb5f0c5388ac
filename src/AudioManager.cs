using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects (clips from Resources "Common/Audio/&lt;SoundType&gt;") and mutes
/// them while ads or web views are up. Made on first use and kept across scenes.
/// </summary>
public class AudioManager : MonoBehaviour
{
	public enum SoundType
	{
		UI_Select,
		UI_Button_Back,
		UI_WooshIn
	}

	static AudioManager _instance;
	public static AudioManager instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("AudioManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<AudioManager>();
			}
			return _instance;
		}
	}

	AudioSource effects;
	bool muted;
	readonly Dictionary<SoundType, AudioClip> clips = new Dictionary<SoundType, AudioClip>();

	void Awake()
	{
		_instance = this;
		effects = gameObject.AddComponent<AudioSource>();
	}

	AudioClip GetClip(SoundType type)
	{
		AudioClip clip;
		if (!clips.TryGetValue(type, out clip))
		{
			clip = Resources.Load<AudioClip>("Common/Audio/" + type);
			clips[type] = clip;
		}
		return clip;
	}

	/// <summary>
	/// Plays the effect once on the shared source, or on the given source; a looping effect gets a
	/// source of its own, which is returned so it can be stopped.
	/// </summary>
	public AudioSource PlaySoundEffect(SoundType type, bool loop = false, bool randomPitch = false, AudioSource source = null)
	{
		if (source == null)
			source = loop ? gameObject.AddComponent<AudioSource>() : effects;
		source.mute = muted;
		source.pitch = randomPitch ? Random.Range(0.9f, 1.1f) : 1f;
		if (loop)
		{
			source.clip = GetClip(type);
			source.loop = true;
			source.Play();
		}
		else
		{
			source.PlayOneShot(GetClip(type));
		}
		return source;
	}

	public void Mute(bool mute)
	{
		muted = mute;
		foreach (AudioSource source in GetComponents<AudioSource>())
			source.mute = mute;
	}
}
