/*
 * Locates files under the Resources folder beside the program and turns their bytes into assets
 * through Make, according to the extension and the requested type. Each result is cached by
 * lowercased path plus type name until it is destroyed. AssetBundle splits a text blob into named
 * entries and builds them by the same Fits and Make rules, with its own cache per entry and type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	// Loads assets by path from the output's Resources folder: text as TextAsset, json as a
	// ScriptableObject, .layout as a GameObject (not in the scene, like a prefab), art as a blank
	// placeholder named after the file.
	public static class Resources
	{
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExts = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] imageExts = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".exr", ".tif" };
		static readonly string[] audioExts = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

		internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		static bool IsArt(Type t)
		{
			return t.Assembly == typeof(Object).Assembly && t != typeof(Object) && !typeof(GameObject).IsAssignableFrom(t)
				&& !typeof(Component).IsAssignableFrom(t) && t != typeof(TextAsset) && !typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract;
		}
		// Whether a file of this extension can be loaded as the type.
		internal static bool Fits(string ext, Type t)
		{
			ext = ext.ToLowerInvariant();
			if (typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t)) return ext == ".layout";
			if (t == typeof(TextAsset)) return textExts.Contains(ext);
			if (typeof(ScriptableObject).IsAssignableFrom(t)) return ext == ".json";
			if (t == typeof(Object)) return ext == ".layout" || textExts.Contains(ext) || imageExts.Contains(ext) || audioExts.Contains(ext);
			if (typeof(Texture).IsAssignableFrom(t) || t == typeof(Sprite)) return imageExts.Contains(ext);
			if (t == typeof(AudioClip)) return audioExts.Contains(ext);
			return IsArt(t);
		}

		// The file at a Resources path (without extension, any case) that fits the type.
		internal static string FindFile(string path, Type type)
		{
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && Fits(Path.GetExtension(f), type));
		}

		// Makes an asset of the type from a file's content (shared with asset bundles).
		internal static Object Make(byte[] data, string ext, string name, Type type)
		{
			ext = (ext ?? "").ToLowerInvariant();
			if (type == typeof(Object))
				type = ext == ".layout" ? typeof(GameObject) : textExts.Contains(ext) ? typeof(TextAsset) : imageExts.Contains(ext) ? typeof(Texture2D)
					: audioExts.Contains(ext) ? typeof(AudioClip) : null;
			if (type == null) return null;
			if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
			{
				if (data == null) return null;
				List<GameObject> roots = Layout.Build(Encoding.UTF8.GetString(data), name);
				if (roots.Count == 0) return null;
				return type == typeof(GameObject) ? (Object)roots[0] : roots[0].GetComponent(type);
			}
			if (type == typeof(TextAsset)) return data != null ? new TextAsset(data, name) : null;
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (data == null || type.IsAbstract) return null;
				var so = (ScriptableObject)Activator.CreateInstance(type, true);
				using (JsonDocument doc = JsonDocument.Parse(data, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
					Serial.FromJson(doc.RootElement, type, so);
				so.name = name;
				ScriptableObject.all.Add(so);
				Engine.Call(so, "Awake");
				Engine.Call(so, "OnEnable");
				return so;
			}
			if (!IsArt(type)) return null;
			// Images, audio and other art come out as empty instances that carry only the file
			// name, whereas Unity decodes the file's data into them.
			var art = (Object)Activator.CreateInstance(type, true);
			art.name = name;
			return art;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path.ToLowerInvariant() + "|" + systemTypeInstance.FullName;
			Object o;
			if (cache.TryGetValue(key, out o) && o) return o;
			string file = FindFile(path, systemTypeInstance);
			o = Make(file != null ? File.ReadAllBytes(file) : null, file != null ? Path.GetExtension(file) : null, Path.GetFileName(path), systemTypeInstance);
			if (o != null) cache[key] = o;
			return o;
		}
		/// <summary>
		/// The asset is loaded before the call returns, so the request wraps an asset that is
		/// already loaded, while Unity loads it over later frames.
		/// </summary>
		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest(Load(path)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load<T>(path)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

		// Everything under the folder (and its subfolders) that loads as the type, by file name.
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Where(f => Fits(Path.GetExtension(f), systemTypeInstance))
				.Select(f => Load(Path.Combine(path, Path.GetRelativePath(dir, Path.ChangeExtension(f, null))).Replace('\\', '/'), systemTypeInstance))
				.Where(o => o != null).ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			// This only forgets the cache entries for the asset, so a later Load builds a new
			// object; Unity frees the asset's memory instead.
			foreach (var pair in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).ToList()) cache.Remove(pair.Key);
		}
		/// <summary>
		/// This completes at once and frees nothing, whereas Unity finishes over later frames after
		/// unloading assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	// The stand-in's plain bundle form: a text where each asset starts with a line "=== Name.ext"
	// and its content follows until the next such line.
	public class AssetBundle : Object
	{
		List<KeyValuePair<string, byte[]>> entries = new List<KeyValuePair<string, byte[]>>();
		Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }
		/// <summary>
		/// The crc argument is ignored here, unlike Unity, which rejects a bundle whose checksum
		/// does not match a nonzero crc.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
		{
			string text = binary != null ? Encoding.UTF8.GetString(binary) : "";
			if (!text.StartsWith("=== "))
			{
				Debug.LogError("Failed to read data for the AssetBundle.");
				return null;
			}
			var bundle = new AssetBundle();
			foreach (string part in ("\n" + text.Replace("\r", "")).Split(new[] { "\n=== " }, StringSplitOptions.RemoveEmptyEntries))
			{
				int nl = part.IndexOf('\n');
				string name = (nl < 0 ? part : part.Substring(0, nl)).Trim();
				bundle.entries.Add(new KeyValuePair<string, byte[]>(name, Encoding.UTF8.GetBytes(nl < 0 ? "" : part.Substring(nl + 1))));
			}
			return bundle;
		}
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return new AssetBundleCreateRequest(LoadFromMemory(binary)); }
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return new AssetBundleCreateRequest(LoadFromMemory(binary)); }
		static string Key(string n)
		{
			n = n.Replace('\\', '/').ToLowerInvariant();
			int slash = n.LastIndexOf('/'), dot = n.LastIndexOf('.');
			return dot > slash ? n.Substring(0, dot) : n;
		}
		static string Last(string key) { return key.Substring(key.LastIndexOf('/') + 1); }

		// Matches the asset path with or without extension, any case; a bare name matches by the last path part.
		Object Get(KeyValuePair<string, byte[]> e, Type type)
		{
			string k = e.Key + "|" + type.FullName;
			Object o;
			if (assets.TryGetValue(k, out o) && o) return o;
			if (type != typeof(TextAsset) && type != typeof(Object) && !Resources.Fits(Path.GetExtension(e.Key), type)) return null;
			o = Resources.Make(e.Value, Path.GetExtension(e.Key), Path.GetFileNameWithoutExtension(e.Key), type);
			if (o == null && typeof(ScriptableObject).IsAssignableFrom(type) == false && type != typeof(Object) && Path.GetExtension(e.Key).ToLowerInvariant() == ".json")
				o = Resources.Make(e.Value, ".json", Path.GetFileNameWithoutExtension(e.Key), typeof(TextAsset));
			if (o != null) assets[k] = o;
			return o;
		}
		IEnumerable<KeyValuePair<string, byte[]>> Matches(string name)
		{
			string key = Key(name);
			return entries.Where(e => Key(e.Key) == key).Concat(entries.Where(e => !key.Contains('/') && Last(Key(e.Key)) == key));
		}

		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public Object LoadAsset(string name, Type type)
		{
			foreach (var e in Matches(name))
			{
				Object o = Get(e, type);
				if (o != null && type.IsInstanceOfType(o)) return o;
			}
			return null;
		}
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { Object o = LoadAsset(name, type); return new AssetBundleRequest(o, o != null ? new[] { o } : new Object[0]); }
		public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
		public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
		public Object[] LoadAllAssets(Type type) { return entries.Select(e => Get(e, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray(); }
		public string[] GetAllAssetNames() { return entries.Select(e => e.Key.ToLowerInvariant()).ToArray(); }
		public bool Contains(string name) { return Matches(name).Any(); }
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in assets.Values) if (o) Object.DestroyImmediate(o);
			assets.Clear();
			m_Destroyed = true;
		}
	}
}
