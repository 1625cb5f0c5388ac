using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// One HTTP request, sent on a worker thread through System.Net. Its answer (text, bytes, error) is
/// filled in there, and onResponse is called on the game's thread once it is complete.
/// </summary>
public class DraranorHttp
{
	public class Response
	{
		public int StatusCode;
		public string ContentType;
	}

	static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

	public Action<DraranorHttp> onResponse;
	/// <summary>The body as text when the server says it is text (text/*, json, xml), else null.</summary>
	public string text;
	public byte[] bytes;
	/// <summary>Null on success.</summary>
	public string errorMessage;
	public WebExceptionStatus webException = WebExceptionStatus.Success;
	public Response response;

	DraranorHttp(Func<HttpRequestMessage> makeRequest)
	{
		Semaphore done = Global.CreateWaiter(delegate
		{
			if (onResponse != null)
				onResponse(this);
		});
		Task.Run(async delegate
		{
			try
			{
				using (HttpResponseMessage answer = await client.SendAsync(makeRequest()))
				{
					bytes = await answer.Content.ReadAsByteArrayAsync();
					MediaTypeHeaderValue type = answer.Content.Headers.ContentType;
					response = new Response { StatusCode = (int)answer.StatusCode, ContentType = type != null ? type.ToString() : null };
					if (type != null && (type.MediaType.StartsWith("text/") || type.MediaType.Contains("json") || type.MediaType.Contains("xml")))
						text = System.Text.Encoding.UTF8.GetString(bytes);
					if (!answer.IsSuccessStatusCode)
					{
						webException = WebExceptionStatus.ProtocolError;
						errorMessage = (int)answer.StatusCode + " " + answer.ReasonPhrase;
					}
				}
			}
			catch (HttpRequestException e)
			{
				Fail(e, e.HttpRequestError == HttpRequestError.NameResolutionError ? WebExceptionStatus.NameResolutionFailure
					: e.HttpRequestError == HttpRequestError.ConnectionError ? WebExceptionStatus.ConnectFailure
					: e.HttpRequestError == HttpRequestError.ResponseEnded ? WebExceptionStatus.ReceiveFailure
					: WebExceptionStatus.UnknownError);
			}
			catch (TaskCanceledException e)
			{
				// The request was given up after the timeout.
				Fail(e, WebExceptionStatus.RequestCanceled);
			}
			catch (Exception e)
			{
				Fail(e, WebExceptionStatus.UnknownError);
			}
			Global.ReleaseWaiter(done);
		});
	}

	void Fail(Exception e, WebExceptionStatus status)
	{
		webException = status;
		errorMessage = e.Message;
	}

	/// <summary>
	/// A request without a body (GET, DELETE, ...).
	/// </summary>
	public static DraranorHttp Request(string method, string url)
	{
		return new DraranorHttp(() => new HttpRequestMessage(new HttpMethod(method), url));
	}

	/// <summary>
	/// Posts the bytes with their content type to the url (a string, as servers hand addresses back).
	/// </summary>
	public static DraranorHttp Request(object url, byte[] data, string contentType)
	{
		return new DraranorHttp(delegate
		{
			var request = new HttpRequestMessage(HttpMethod.Post, (string)url);
			request.Content = new ByteArrayContent(data);
			if (contentType != null)
				request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
			return request;
		});
	}
}
