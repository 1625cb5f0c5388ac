/*
 * Clip length, frequency and channels are plain settable fields here, not values read from loaded
 * audio as in Unity, so a clip's length and samples are only what the program assigns.
 */
namespace UnityEngine
{
	// Audio of the engine stand-in: nothing is heard. Sources keep their settings and play state
	// (a clip of unknown length, as placeholders are, plays until stopped); each play is logged.
	public class AudioClip : Object
	{
		public float length;
		public int frequency = 44100;
		public int channels = 2;
		public int samples { get { return (int)(length * frequency); } }
		public AudioClip() { }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float spatialBlend;
		public int priority = 128;
		bool playing, paused;
		float startTime, pausedAt;

		static float Now { get { return Time.unscaledTime; } }
		float Elapsed { get { return ((paused ? pausedAt : Now) - startTime) * pitch; } }

		public bool isPlaying { get { return playing && !paused && Within; } }
		bool Within { get { return loop || clip == null || clip.length <= 0f || Elapsed < clip.length; } }

		public float time
		{
			get { if (!playing) return 0f; float e = Elapsed; return clip != null && clip.length > 0f && loop ? e % clip.length : e; }
			set { startTime = (paused ? pausedAt : Now) - value / pitch; }
		}

		public void Play() { PlayDelayed(0f); }
		public void PlayDelayed(float delay)
		{
			if (clip == null) return;
			playing = true;
			paused = false;
			startTime = Now + delay;
			Debug.Log("[audio] play " + clip.name + (delay > 0f ? " after " + delay + "s" : ""));
		}
		public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
			if (oneShot != null) Debug.Log("[audio] one shot " + oneShot.name);
		}
		public void Stop() { playing = false; paused = false; }
		public void Pause() { if (playing && !paused) { paused = true; pausedAt = Now; } }
		public void UnPause() { if (paused) { paused = false; startTime += Now - pausedAt; } }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { if (clip != null) Debug.Log("[audio] one shot " + clip.name); }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
}
