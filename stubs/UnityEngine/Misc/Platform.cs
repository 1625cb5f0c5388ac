/*
 * Stands in for the device, the player and storage as one fixed Android phone, whose values are
 * constants or plain settable statics instead of being read from hardware.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

	// The player as it runs on the stand-in Android phone. Its folders are real folders on this machine.
	public static class Application
	{
		/// <summary>
		/// Always Android here, whatever machine runs it, unlike Unity, which reports the platform
		/// the player is built for.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isPlaying { get { return true; } }
		// Not installed from an app store: no genuine check.
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return false; } }
		public static string identifier { get { return "com.brake.breakjourney"; } }
		public static string version = "1.0";
		public static string unityVersion { get { return "2019.4.0f1"; } }
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate = -1;
		public static bool runInBackground;

		// Env PERSISTENT_DATA_PATH, else ./persistent under the working folder; made when missing.
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				p = Path.GetFullPath(string.IsNullOrEmpty(p) ? "persistent" : p);
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string temporaryCachePath
		{
			get { string p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; }
		}

		/// <summary>
		/// Both only log here, while Unity opens the URL or closes the player.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Debug.Log("Application.Quit"); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Width and height can be set here and start at 1280 by 720, while in Unity they are
		/// read-only and give the real display size.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 320f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		/// <summary>
		/// The whole screen here, while Unity leaves out cutouts and system bars.
		/// </summary>
		public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// These are fixed strings here, while Unity reads them from the device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static string deviceName { get { return "StandIn"; } }
		public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
		public static int systemMemorySize { get { return 4096; } }
	}

	// The phone's vibrator and activity indicator: calls are logged and the indicator's state kept.
	public static class Handheld
	{
		static AndroidActivityIndicatorStyle style = AndroidActivityIndicatorStyle.DontShow;
		public static bool activityIndicatorRunning { get; private set; }
		/// <summary>
		/// This only logs, while Unity makes the device vibrate.
		/// </summary>
		public static void Vibrate() { Debug.Log("Handheld.Vibrate"); }
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle s) { style = s; }
		public static int GetActivityIndicatorStyle() { return (int)style; }
		public static void StartActivityIndicator() { activityIndicatorRunning = true; Debug.Log("Handheld.StartActivityIndicator " + style); }
		public static void StopActivityIndicator() { activityIndicatorRunning = false; Debug.Log("Handheld.StopActivityIndicator"); }
	}

	// Kept in memory and written by Save to PlayerPrefs.json under persistentDataPath; read again
	// when that folder changes.
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> data;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JsonElement> Data
		{
			get
			{
				string p = FilePath;
				if (data == null || loadedFrom != p)
				{
					loadedFrom = p;
					data = File.Exists(p) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(p)) : new Dictionary<string, JsonElement>();
				}
				return data;
			}
		}

		static void Put(string key, object v) { Data[key] = JsonSerializer.SerializeToElement(v); }
		public static void SetInt(string key, int value) { Put(key, value); }
		public static void SetFloat(string key, float value) { Put(key, value); }
		public static void SetString(string key, string value) { Put(key, value); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement e;
			return Data.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f)
		{
			JsonElement e;
			return Data.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement e;
			return Data.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}
		public static bool HasKey(string key) { return Data.ContainsKey(key); }
		public static void DeleteKey(string key) { Data.Remove(key); }
		public static void DeleteAll() { Data.Clear(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data)); }
	}

	// The remote configuration service stand-in: it holds what a test sets (SetValue), nothing else.
	public static class RemoteSettings
	{
		public delegate void UpdatedEventHandler();
		public static event UpdatedEventHandler Updated;
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static void SetValue(string key, object value) { values[key] = value; }
		public static void Clear() { values.Clear(); }
		// Fetching again raises Updated with the held values.
		public static void ForceUpdate() { if (Updated != null) Updated(); }

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			if (!values.TryGetValue(key, out v)) return defaultValue;
			try { return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture); }
			catch (Exception) { return defaultValue; }
		}
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static long GetLong(string key, long defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static bool GetBool(string key, bool defaultValue = false) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static string[] GetKeys() { return values.Keys.ToArray(); }
		public static int GetCount() { return values.Count; }
	}
}
