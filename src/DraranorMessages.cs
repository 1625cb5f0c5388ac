using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Messages to the player: the start screen's notifications, popups, the banners and actions that
/// messages carry, and the images they show. The messages server is a plain stand-in (stubs/ReplayServer
/// with --messages) serving the banners of a file; the notifications, popups and actions are real.
/// </summary>
public static class DraranorMessages
{
	/// <summary>
	/// An image by address: "res:Path" for Resources, else a web address. An SDF image is a shape
	/// tinted with color.
	/// </summary>
	public class ImageInfo
	{
		public string url;
		public Color color = Color.white;
		public bool sdf;

		public ImageInfo() {}

		public ImageInfo(string url, bool sdf)
		{
			this.url = url;
			this.sdf = sdf;
		}
	}

	public class Notification
	{
		public enum Priority { Low, Normal, High, VeryHigh }

		public string id;
		public string title;
		public string sub;
		public ImageInfo icon = new ImageInfo();
		/// <summary>A persistent notification stays after a tap; any other is removed by it.</summary>
		public bool persist;
		public Priority priority = Priority.Normal;
		public System.Action onTap;

		/// <summary>
		/// Tells the views that this notification's texts or icon changed.
		/// </summary>
		public void OnUpdate()
		{
			if (notificationsChanged != null)
				notificationsChanged();
		}

		public void Tap()
		{
			if (onTap != null)
				onTap();
			if (!persist)
				RemoveNotification(id);
		}
	}

	public class Popup
	{
		public class ButtonInfo
		{
			/// <summary>The button's text ("t9n:key" to translate); a button with an image shows that instead.</summary>
			public string label;
			public ImageInfo image;
			public System.Action action;

			public ButtonInfo() {}
			public ButtonInfo(string label, System.Action action) { this.label = label; this.action = action; }
			public ButtonInfo(ImageInfo image, System.Action action) { this.image = image; this.action = action; }
		}

		public string head;
		public string body;
		public ImageInfo icon = new ImageInfo();
		public ButtonInfo[] buttons;
	}

	/// <summary>
	/// A banner that a message puts on the game-over screen, built by the BannerSystem template named
	/// by template.
	/// </summary>
	public class Banner
	{
		public string id;
		public string template;
		/// <summary>What a tap on the banner does (usually running the message's Action).</summary>
		public System.Action action;
		public Dictionary<string, object> data = new Dictionary<string, object>();
		public Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Dictionary<string, ImageInfo> images = new Dictionary<string, ImageInfo>();
	}

	/// <summary>
	/// What a message asks the game to do: a type, run by the delegate registered for it, and its data.
	/// </summary>
	public class Action
	{
		static readonly Dictionary<string, System.Action<Action>> delegates = new Dictionary<string, System.Action<Action>>();

		public string type;
		public Dictionary<string, object> data;

		public Action(string type, Dictionary<string, object> data)
		{
			this.type = type;
			this.data = data;
		}

		public static void AddActionDelegate(string type, System.Action<Action> handler)
		{
			delegates[type] = handler;
		}

		public void Run()
		{
			System.Action<Action> handler;
			if (delegates.TryGetValue(type, out handler))
				handler(this);
			else
				Debug.LogWarning("DraranorMessages: no handler for action " + type);
		}
	}

	/// <summary>
	/// Sprites by address, fetched once: "res:" from Resources, anything else over HTTP.
	/// </summary>
	public class ImageCache
	{
		readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
		readonly Dictionary<string, List<System.Action<Sprite>>> waiting = new Dictionary<string, List<System.Action<Sprite>>>();

		public void FetchSprite(string url, System.Action<Sprite> onLoaded)
		{
			Sprite sprite;
			if (sprites.TryGetValue(url, out sprite))
			{
				onLoaded(sprite);
				return;
			}
			if (url.StartsWith("res:"))
			{
				sprite = Resources.Load<Sprite>(url.Substring(4));
				sprites[url] = sprite;
				onLoaded(sprite);
				return;
			}

			List<System.Action<Sprite>> callbacks;
			if (waiting.TryGetValue(url, out callbacks))
			{
				callbacks.Add(onLoaded);
				return;
			}
			waiting[url] = callbacks = new List<System.Action<Sprite>> { onLoaded };
			DraranorHttp.Request("GET", url).onResponse = delegate(DraranorHttp http)
			{
				waiting.Remove(url);
				var texture = new Texture2D(2, 2);
				if (http.errorMessage != null || !ImageConversion.LoadImage(texture, http.bytes))
				{
					Debug.LogWarning("DraranorMessages: image " + url + " could not be fetched: " + http.errorMessage);
					return;
				}
				sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				sprites[url] = sprite;
				foreach (System.Action<Sprite> callback in callbacks)
					callback(sprite);
			};
		}
	}

	public static readonly ImageCache imageCache = new ImageCache();

	/// <summary>The notifications in the order they were added.</summary>
	public static readonly List<Notification> notifications = new List<Notification>();
	/// <summary>Raised when a notification is added, removed or updated.</summary>
	public static event System.Action notificationsChanged;

	/// <summary>The banners the server's messages hold.</summary>
	public static readonly List<Banner> banners = new List<Banner>();

	/// <summary>Raised to show a popup; the view calls back with the result (0 closed, n button n).</summary>
	public static event System.Action<Popup, System.Action<int>> showPopup;

	/// <summary>
	/// Adds the notification unless one with its id is already there: the first keeps its place, as
	/// a season's own notification over the plain one of the same pack.
	/// </summary>
	public static void AddNotification(Notification n)
	{
		if (GetNotification(n.id) != null)
			return;
		notifications.Add(n);
		if (notificationsChanged != null)
			notificationsChanged();
	}

	public static void RemoveNotification(string id)
	{
		if (notifications.RemoveAll(x => x.id == id) > 0 && notificationsChanged != null)
			notificationsChanged();
	}

	public static Notification GetNotification(string id)
	{
		return notifications.Find(x => x.id == id);
	}

	public static void ShowPopup(Popup popup, System.Action<int> onResult = null)
	{
		if (showPopup != null)
			showPopup(popup, onResult);
	}

	/// <summary>
	/// Asks the messages server (GET {server}/messages) for the player's messages: a JSON list of
	/// banners, each {"id", "template", "data": {...}, "colors": {name: [r, g, b, a]},
	/// "images": {name: {"url", "sdf"}}, "action": {"type", "data": {...}}}. No answer leaves no banners.
	/// </summary>
	public static void GetMessagesFromServer()
	{
		banners.Clear();
		string server = CloudConfig.MessagesServer;
		if (server == null)
			return;
		DraranorHttp.Request("GET", server + "/messages").onResponse = delegate(DraranorHttp http)
		{
			List<object> messages = http.errorMessage == null ? MiniJSON.Json.Deserialize(http.text) as List<object> : null;
			if (messages == null)
			{
				Debug.Log("DraranorMessages: no messages from the server: " + (http.errorMessage ?? "not a list"));
				return;
			}
			foreach (Dictionary<string, object> message in messages)
				banners.Add(ToBanner(message));
			Debug.Log("DraranorMessages: " + banners.Count + " banners from the server");
		};
	}

	static Banner ToBanner(Dictionary<string, object> message)
	{
		var banner = new Banner { id = message["id"] as string, template = message["template"] as string, data = Field(message, "data") };
		foreach (KeyValuePair<string, object> colorEntry in Field(message, "colors"))
		{
			var rgba = (List<object>)colorEntry.Value;
			banner.colors[colorEntry.Key] = new Color(System.Convert.ToSingle(rgba[0]), System.Convert.ToSingle(rgba[1]), System.Convert.ToSingle(rgba[2]), System.Convert.ToSingle(rgba[3]));
		}
		foreach (KeyValuePair<string, object> imageEntry in Field(message, "images"))
		{
			var image = (Dictionary<string, object>)imageEntry.Value;
			banner.images[imageEntry.Key] = new ImageInfo(image["url"] as string, true.Equals(image.GetValueOrDefault("sdf")));
		}
		Dictionary<string, object> action = Field(message, "action");
		if (action.Count > 0)
			banner.action = new Action(action["type"] as string, Field(action, "data")).Run;
		return banner;
	}

	/// <summary>The object under key, or an empty one.</summary>
	static Dictionary<string, object> Field(Dictionary<string, object> parent, string key)
	{
		return parent.GetValueOrDefault(key) as Dictionary<string, object> ?? new Dictionary<string, object>();
	}
}
