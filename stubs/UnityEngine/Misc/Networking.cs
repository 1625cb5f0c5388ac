/*
 * Web requests go out through one shared HttpClient as soon as SendWebRequest is called, and the
 * operation it queues in Engine.operations later calls Finish to fill in the code, headers, body
 * and result; WWW wraps one such request, sent from its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	// Web requests of the engine stand-in: a real HTTP call (System.Net.Http) to the given URL, run in
	// the background; its operation completes at the start of the next frame (waiting there for the
	// answer if it is not in yet), so a run takes the same frames every time.
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		Dictionary<string, string> responseHeaders;
		Task<HttpResponseMessage> sending;
		CancellationTokenSource cancel;

		public string url;
		public string method;
		public DownloadHandler downloadHandler;
		public UploadHandler uploadHandler;
		public int timeout;
		public bool isDone { get; private set; }
		public Result result { get; private set; }
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public bool isNetworkError { get { return result == Result.ConnectionError; } }
		public bool isHttpError { get { return result == Result.ProtocolError; } }
		/// <summary>
		/// In this stub this is only ever 0 or 1, while Unity also reports fractions as the body
		/// downloads.
		/// </summary>
		public float downloadProgress { get { return isDone ? 1f : 0f; } }

		public UnityWebRequest() : this(null, "GET") { }
		public UnityWebRequest(string url) : this(url, "GET") { }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }
		// The data is sent url-escaped as a form, as the engine does.
		public static UnityWebRequest Post(string uri, string postData)
		{
			var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))));
			r.uploadHandler.contentType = "application/x-www-form-urlencoded";
			return r;
		}
		public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
		public string GetRequestHeader(string name) { string v; return requestHeaders.TryGetValue(name, out v) ? v : null; }
		public string GetResponseHeader(string name)
		{
			if (responseHeaders == null) return null;
			string v;
			return responseHeaders.TryGetValue(name, out v) ? v : responseHeaders.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
		}
		public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var msg = new HttpRequestMessage(new HttpMethod(method), url);
			if (uploadHandler != null && uploadHandler.data != null)
			{
				msg.Content = new ByteArrayContent(uploadHandler.data);
				if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			foreach (var h in requestHeaders)
				if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
				{
					msg.Content.Headers.Remove(h.Key);
					msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
			sending = SendAsync(msg, cancel.Token);
			var op = new UnityWebRequestAsyncOperation(this);
			op.activate = Finish;
			Engine.operations.Add(op);
			return op;
		}

		static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage msg, CancellationToken token)
		{
			HttpResponseMessage r = await client.SendAsync(msg, token).ConfigureAwait(false);
			await r.Content.LoadIntoBufferAsync().ConfigureAwait(false);
			return r;
		}

		// On the game's thread, at the frame after sending.
		void Finish()
		{
			try
			{
				HttpResponseMessage r = sending.GetAwaiter().GetResult();
				responseCode = (long)r.StatusCode;
				responseHeaders = r.Headers.Concat(r.Content.Headers).GroupBy(h => h.Key).ToDictionary(g => g.Key, g => string.Join(", ", g.First().Value));
				byte[] body = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				if (downloadHandler != null) downloadHandler.Receive(body);
				if (responseCode >= 400)
				{
					result = Result.ProtocolError;
					error = "HTTP/1.1 " + responseCode + " " + r.ReasonPhrase;
				}
				else result = Result.Success;
			}
			catch (OperationCanceledException)
			{
				result = Result.ConnectionError;
				error = cancel.IsCancellationRequested && timeout > 0 ? "Request timeout" : "Request aborted";
			}
			catch (Exception e)
			{
				result = Result.ConnectionError;
				error = "Cannot connect to destination host";
				Debug.Log("[http] " + method + " " + url + ": " + e.GetBaseException().Message);
			}
			isDone = true;
		}

		public void Abort() { if (cancel != null) cancel.Cancel(); }
		public void Dispose() { if (cancel != null) cancel.Dispose(); }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; private set; }
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
	}

	public class DownloadHandler : IDisposable
	{
		public byte[] data { get; private set; }
		public bool isDone { get; private set; }
		public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
		internal virtual void Receive(byte[] body) { data = body; isDone = true; }
		/// <summary>
		/// An empty body here, where Unity releases the handler's native buffer.
		/// </summary>
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType;
		public void Dispose() { }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}
}

namespace UnityEngine
{
	using UnityEngine.Networking;

	// The old web API, over UnityWebRequest: a coroutine waits on it until it is done.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest request;
		readonly UnityWebRequestAsyncOperation op;
		Texture2D m_Texture;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			request = new UnityWebRequest(url, postData == null ? "GET" : "POST", new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
			if (postData != null) request.uploadHandler.contentType = "application/x-www-form-urlencoded";
			if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
			op = request.SendWebRequest();
		}

		public string url { get; private set; }
		public bool isDone { get { return op.isDone; } }
		public override bool keepWaiting { get { return !op.isDone; } }
		public float progress { get { return op.isDone ? 1f : 0f; } }
		public string error { get { return request.error; } }
		public byte[] bytes { get { return request.downloadHandler.data ?? new byte[0]; } }
		public string text { get { return request.downloadHandler.text ?? ""; } }
		public Dictionary<string, string> responseHeaders { get { return request.GetResponseHeaders() ?? new Dictionary<string, string>(); } }
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(bytes); }
				return m_Texture;
			}
		}
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public void Dispose() { request.Dispose(); }
	}
}
