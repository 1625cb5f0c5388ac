using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

/// <summary>
/// Stand-in for the game's replay-sharing server, on 127.0.0.1. The game's protocol:
///   GET  /replay/init?length=N&amp;md5=HEX&amp;version=V
///        -> {"upload": URL, "onUploaded": URL, "onError": URL}, or {"upgrade": true} for an app
///           older than --min-version, or {"error": TEXT} for a replay it won't take.
///   POST upload URL (the replay's bytes) -> checks length and MD5, stores them, answers a receipt
///        (JSON, with a token); a mismatch answers 400.
///   POST onUploaded URL (the receipt as received) -> {"url": URL of the replay} plus "subject" and
///        "body" when given by --subject/--body; a receipt that doesn't match -> {"error": TEXT}.
///   POST onError URL (the game's error text) -> logged, the pending upload dropped.
///   GET  /r/ID -> the stored replay's bytes.
/// With --messages FILE it stands for the game's messages server too:
///   GET  /messages -> the file's text as it is now: a JSON list of banners (see
///        DraranorMessages.GetMessagesFromServer); 404 without a file.
/// Options: --port N (else env REPLAY_SERVER_PORT, else 8931), --max-bytes N (default 1048576),
/// --min-version V, --subject TEXT, --body TEXT (with {0} for the link), --messages FILE.
/// </summary>
public class ReplayServer
{
	class Upload
	{
		public int length;
		public string md5;
		public string token;
		public byte[] data;
		public bool confirmed;
	}

	readonly HttpListener listener = new HttpListener();
	readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
	readonly object gate = new object();
	int nextId;

	public int Port;
	public int MaxBytes = 1024 * 1024;
	public Version MinVersion;
	public string Subject;
	public string Body;
	public string MessagesFile;

	public ReplayServer(int port)
	{
		Port = port;
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
	}

	/// <summary>The bytes stored under a replay id, or null.</summary>
	public byte[] GetStored(string id)
	{
		lock (gate)
		{
			Upload u;
			return uploads.TryGetValue(id, out u) && u.confirmed ? u.data : null;
		}
	}

	public void Start()
	{
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
		Console.WriteLine("ReplayServer: listening on http://127.0.0.1:" + Port + "/");
	}

	public void Stop()
	{
		listener.Stop();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (HttpListenerException) { return; }
			catch (ObjectDisposedException) { return; }
			try { Handle(context); }
			catch (Exception e) { Console.WriteLine("ReplayServer: " + e.Message); }
			finally { context.Response.Close(); }
		}
	}

	void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
		string baseUrl = "http://" + request.Url.Authority;
		byte[] body;
		using (var ms = new MemoryStream())
		{
			request.InputStream.CopyTo(ms);
			body = ms.ToArray();
		}

		if (request.HttpMethod == "GET" && parts.Length == 2 && parts[0] == "replay" && parts[1] == "init")
			Init(context, baseUrl);
		else if (request.HttpMethod == "POST" && parts.Length == 3 && parts[0] == "replay" && parts[1] == "upload")
			Store(context, parts[2], body);
		else if (request.HttpMethod == "POST" && parts.Length == 3 && parts[0] == "replay" && parts[1] == "confirm")
			Confirm(context, parts[2], body, baseUrl);
		else if (request.HttpMethod == "POST" && parts.Length == 3 && parts[0] == "replay" && parts[1] == "error")
		{
			Console.WriteLine("ReplayServer: upload " + parts[2] + " failed on the device: " + Encoding.UTF8.GetString(body));
			lock (gate) uploads.Remove(parts[2]);
			Reply(context, 200, "text/plain", "ok");
		}
		else if (request.HttpMethod == "GET" && parts.Length == 1 && parts[0] == "messages" && MessagesFile != null)
			Reply(context, 200, "application/json", File.ReadAllBytes(MessagesFile));
		else if (request.HttpMethod == "GET" && parts.Length == 2 && parts[0] == "r" && GetStored(parts[1]) != null)
			Reply(context, 200, "application/octet-stream", GetStored(parts[1]));
		else
			Reply(context, 404, "text/plain", "not found");
	}

	void Init(HttpListenerContext context, string baseUrl)
	{
		var query = context.Request.QueryString;
		int length;
		Version version;
		string md5 = (query["md5"] ?? "").ToLowerInvariant();

		if (MinVersion != null && (!Version.TryParse(query["version"], out version) || version < MinVersion))
		{
			Json(context, new Dictionary<string, object> { { "upgrade", true } });
			return;
		}
		if (!int.TryParse(query["length"], out length) || length <= 0 || length > MaxBytes)
		{
			Json(context, new Dictionary<string, object> { { "error", "This replay is too long to share." } });
			return;
		}
		if (md5.Length != 32)
		{
			Json(context, new Dictionary<string, object> { { "error", "Bad replay hash." } });
			return;
		}

		string id;
		lock (gate)
		{
			id = (++nextId).ToString("x6");
			uploads[id] = new Upload { length = length, md5 = md5 };
		}
		Console.WriteLine("ReplayServer: init " + id + " (" + length + " bytes)");
		Json(context, new Dictionary<string, object> {
			{ "upload", baseUrl + "/replay/upload/" + id },
			{ "onUploaded", baseUrl + "/replay/confirm/" + id },
			{ "onError", baseUrl + "/replay/error/" + id },
		});
	}

	void Store(HttpListenerContext context, string id, byte[] data)
	{
		Upload u;
		lock (gate) uploads.TryGetValue(id, out u);
		if (u == null)
		{
			Reply(context, 404, "text/plain", "unknown upload");
			return;
		}
		string md5 = Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
		if (data.Length != u.length || md5 != u.md5)
		{
			Reply(context, 400, "text/plain", "replay does not match its length or hash");
			return;
		}
		lock (gate)
		{
			u.data = data;
			u.token = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
		}
		Console.WriteLine("ReplayServer: stored " + id + " (" + data.Length + " bytes)");
		Json(context, new Dictionary<string, object> { { "id", id }, { "md5", md5 }, { "token", u.token } });
	}

	void Confirm(HttpListenerContext context, string id, byte[] receipt, string baseUrl)
	{
		Upload u;
		lock (gate) uploads.TryGetValue(id, out u);
		string token = null;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(receipt))
				token = doc.RootElement.GetProperty("token").GetString();
		}
		catch (Exception) { }

		if (u == null || u.data == null || token != u.token)
		{
			Json(context, new Dictionary<string, object> { { "error", "The upload could not be verified." } });
			return;
		}
		lock (gate) u.confirmed = true;
		var answer = new Dictionary<string, object> { { "url", baseUrl + "/r/" + id } };
		if (Subject != null) answer["subject"] = Subject;
		if (Body != null) answer["body"] = Body;
		Console.WriteLine("ReplayServer: confirmed " + id + " at " + answer["url"]);
		Json(context, answer);
	}

	static void Json(HttpListenerContext context, Dictionary<string, object> value)
	{
		Reply(context, 200, "application/json", JsonSerializer.Serialize(value));
	}

	static void Reply(HttpListenerContext context, int status, string contentType, string text)
	{
		Reply(context, status, contentType, Encoding.UTF8.GetBytes(text));
	}

	static void Reply(HttpListenerContext context, int status, string contentType, byte[] data)
	{
		context.Response.StatusCode = status;
		context.Response.ContentType = contentType;
		context.Response.ContentLength64 = data.Length;
		context.Response.OutputStream.Write(data, 0, data.Length);
	}

	public static void Main(string[] args)
	{
		string port = Environment.GetEnvironmentVariable("REPLAY_SERVER_PORT");
		var options = new Dictionary<string, string>();
		for (int i = 0; i + 1 < args.Length; i += 2)
			options[args[i]] = args[i + 1];
		if (options.ContainsKey("--port"))
			port = options["--port"];

		var server = new ReplayServer(string.IsNullOrEmpty(port) ? 8931 : int.Parse(port));
		if (options.ContainsKey("--max-bytes")) server.MaxBytes = int.Parse(options["--max-bytes"]);
		if (options.ContainsKey("--min-version")) server.MinVersion = Version.Parse(options["--min-version"]);
		if (options.ContainsKey("--subject")) server.Subject = options["--subject"];
		if (options.ContainsKey("--body")) server.Body = options["--body"];
		if (options.ContainsKey("--messages")) server.MessagesFile = options["--messages"];
		server.Start();
		Thread.Sleep(Timeout.Infinite);
	}
}
