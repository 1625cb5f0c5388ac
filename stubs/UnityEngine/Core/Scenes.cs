/*
 * Reads the scene list from BuildSettings.txt and queues each load as an operation that runs
 * LoadNow on a later frame, which rebuilds root objects from the scene's layout file and records
 * the active Scene. Animator queues the messages that its layout lists for each state through a
 * shared engine list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal Scene(int index, string name) { buildIndex = index; this.name = name; }
		public int buildIndex { get; private set; }
		public string name { get; private set; }
		public string path { get { return buildIndex >= 0 && buildIndex < SceneManager.Paths.Length ? SceneManager.Paths[buildIndex] : ""; } }
		/// <summary>
		/// isLoaded and IsValid are true whenever a name is set, so the default Scene that
		/// GetActiveScene returns before any load is invalid; Unity always has a valid active
		/// scene.
		/// </summary>
		public bool isLoaded { get { return name != null; } }
		public bool IsValid() { return name != null; }
		public static bool operator ==(Scene a, Scene b) { return a.buildIndex == b.buildIndex && a.name == b.name; }
		public static bool operator !=(Scene a, Scene b) { return !(a == b); }
		public override bool Equals(object o) { return o is Scene && this == (Scene)o; }
		public override int GetHashCode() { return buildIndex; }
	}

	// Scenes by build index from Resources/BuildSettings.txt, one layout path a line.
	public static class SceneManager
	{
		static Scene active;
		public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static string[] Paths
		{
			get
			{
				string file = Path.Combine(Resources.Root, "BuildSettings.txt");
				return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray() : new string[0];
			}
		}
		static int IndexOf(string name)
		{
			string[] paths = Paths;
			for (int i = 0; i < paths.Length; i++)
				if (paths[i] == name || Path.GetFileName(paths[i]) == name) return i;
			return -1;
		}

		public static int sceneCountInBuildSettings { get { return Paths.Length; } }
		public static Scene GetActiveScene() { return active; }

		// Scripts' loads happen at the start of the next frame, as the engine does them.
		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadSceneAsync(sceneBuildIndex, mode); }
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			int i = IndexOf(sceneName);
			if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return null; }
			return LoadSceneAsync(i, mode);
		}
		// Loads once allowSceneActivation is true, at the start of a later frame; progress stays 0.9 till then.
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= Paths.Length)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			var op = new AsyncOperation { progress = 0.9f };
			op.activate = () => LoadNow(sceneBuildIndex, mode);
			Engine.operations.Add(op);
			return op;
		}

		// Destroys the roots not kept by DontDestroyOnLoad, builds the scene's layout, runs
		// Awake/OnEnable once every object exists, then raises sceneLoaded.
		internal static void LoadNow(int index, LoadSceneMode mode)
		{
			string path = Paths[index];
			string file = Resources.FindFile(path, typeof(GameObject));
			if (file == null) { Debug.LogError("No layout for scene " + index + ": " + path); return; }
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject root in Engine.roots.ToArray()) if (!root.m_DontDestroy) Engine.DestroyNow(root);
			}
			// Additive loads also make the new scene active here, whereas Unity keeps the current
			// active scene until SetActiveScene is called.
			active = new Scene(index, Path.GetFileName(path));
			List<GameObject> roots = Layout.Build(File.ReadAllText(file), path);
			foreach (GameObject r in roots) { r.transform.SetParentRaw(null); Engine.GoLive(r, false); }
			foreach (GameObject r in roots) if (r.activeSelf) Engine.Activate(r);
			if (sceneLoaded != null)
				foreach (Events.UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
					try { handler(active, mode); }
					catch (Exception e) { Debug.LogException(e); }
		}
	}
}

namespace UnityEngine
{
	// An animator without clips: a trigger, Play or enabling completes the state at once, and at the
	// next frame it sends the messages its layout lists for that state ("events=State:Message,...",
	// an empty message for none). "State@seconds" gives the state a clip length: its messages then go
	// out once that much game time has passed. Enabling plays the first listed state.
	public class Animator : Behaviour
	{
		[SerializeField] string events = "";
		public RuntimeAnimatorController runtimeAnimatorController;
		/// <summary>
		/// speed is stored but never applied, so message timing uses the layout's clip lengths
		/// unscaled, unlike Unity, where speed scales playback.
		/// </summary>
		public float speed = 1f;
		[NonSerialized] Dictionary<string, object> parameters = new Dictionary<string, object>();

		IEnumerable<KeyValuePair<string, string>> Events()
		{
			foreach (string e in events.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int c = e.IndexOf(':');
				yield return new KeyValuePair<string, string>((c < 0 ? e : e.Substring(0, c)).Trim(), c < 0 ? "" : e.Substring(c + 1).Trim());
			}
		}
		static string Name(string key) { int a = key.IndexOf('@'); return a < 0 ? key : key.Substring(0, a); }
		static float Length(string key) { int a = key.IndexOf('@'); return a < 0 ? 0f : float.Parse(key.Substring(a + 1), System.Globalization.CultureInfo.InvariantCulture); }
		bool HasState(string state) { return Events().Any(e => Name(e.Key) == state); }

		void OnEnable()
		{
			string first = Events().Select(e => Name(e.Key)).FirstOrDefault();
			if (first != null) Play(first);
		}
		void OnDisable() { Engine.animatorEvents.RemoveAll(e => e.animator == this); }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (!isActiveAndEnabled) return;
			foreach (var e in Events())
				if (Name(e.Key) == stateName && e.Value.Length > 0)
					Engine.animatorEvents.Add(new Engine.AnimatorEvent { animator = this, message = e.Value, frame = Time.frameCount, at = Time.time + Length(e.Key) });
		}
		public void SetTrigger(string name)
		{
			parameters[name] = true;
			if (!HasState(name) || !isActiveAndEnabled) return;
			parameters[name] = false;
			Play(name);
		}
		public void ResetTrigger(string name) { parameters[name] = false; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) ? (int)v : 0; }
		public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) ? (float)v : 0f; }
	}
}
