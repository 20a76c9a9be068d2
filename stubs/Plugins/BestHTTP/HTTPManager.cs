// Stand-in for the BestHTTP library's request manager: sends requests through one HttpClient on a
// background task, to the base URL in the setting GAME_SERVER (path and query kept; with no
// GAME_SERVER the request fails and nothing leaves the machine). Finished requests wait in a queue
// that the main thread empties every frame: a hidden GameObject with an HTTPUpdateDelegator
// component (made on the first Send, kept across scene loads, remade if destroyed) pumps it in
// Update, and a coroutine waiting on a request pumps it too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	internal static class HTTPManager
	{
		private const string ServerSetting = "GAME_SERVER";

		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		private static readonly ConcurrentQueue<HTTPRequest> finished = new ConcurrentQueue<HTTPRequest>();
		private static HTTPUpdateDelegator pump;

		/// <summary>
		/// Main thread: starts the request; its answer is delivered by a later pump.
		/// </summary>
		internal static void SendRequest(HTTPRequest request)
		{
			EnsurePump();

			string baseUrl = Environment.GetEnvironmentVariable(ServerSetting);
			if (string.IsNullOrEmpty(baseUrl)) {
				request.SetError(new InvalidOperationException("the setting " + ServerSetting + " is not set, so no server is reachable"));
				finished.Enqueue(request);
				return;
			}

			HttpRequestMessage message;
			try {
				message = BuildMessage(request, baseUrl);
			} catch (Exception e) {
				request.SetError(e);
				finished.Enqueue(request);
				return;
			}

			Task.Run(async () => {
				try {
					using (HttpResponseMessage answer = await client.SendAsync(message)) {
						byte[] body = await answer.Content.ReadAsByteArrayAsync();
						request.SetResult(new HTTPResponse((int)answer.StatusCode, body));
					}
				} catch (Exception e) {
					request.SetError(e);
				} finally {
					message.Dispose();
					finished.Enqueue(request);
				}
			});
		}

		/// <summary>
		/// Main thread: finishes every request whose answer has come (runs their callbacks).
		/// </summary>
		internal static void DeliverFinished()
		{
			HTTPRequest request;
			while (finished.TryDequeue(out request)) {
				try {
					request.Finish();
				} catch (Exception e) {
					Debug.LogError("HTTP request callback failed: " + e);
				}
			}
		}

		private static void EnsurePump()
		{
			if (pump != null) {
				return;
			}
			GameObject go = new GameObject("HTTP Update Delegator");
			UnityEngine.Object.DontDestroyOnLoad(go);
			pump = go.AddComponent<HTTPUpdateDelegator>();
		}

		private static HttpRequestMessage BuildMessage(HTTPRequest request, string baseUrl)
		{
			Uri target = new Uri(baseUrl.TrimEnd('/') + request.Uri.PathAndQuery);
			HttpRequestMessage message = new HttpRequestMessage(ToHttpMethod(request.MethodType), target);
			if (request.RawData != null) {
				message.Content = new ByteArrayContent(request.RawData);
			}
			foreach (KeyValuePair<string, string> header in request.Headers) {
				if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
					// Body headers belong to the content; without a body they are dropped.
					if (message.Content != null) {
						message.Content.Headers.Remove(header.Key);
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				} else {
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return message;
		}

		private static HttpMethod ToHttpMethod(HTTPMethods method)
		{
			switch (method) {
			case HTTPMethods.Post: return HttpMethod.Post;
			case HTTPMethods.Put: return HttpMethod.Put;
			case HTTPMethods.Delete: return HttpMethod.Delete;
			default: return HttpMethod.Get;
			}
		}
	}

	/// <summary>
	/// The pump: delivers finished requests on the main thread once a frame.
	/// </summary>
	internal class HTTPUpdateDelegator : MonoBehaviour
	{
		void Update()
		{
			HTTPManager.DeliverFinished();
		}
	}
}
