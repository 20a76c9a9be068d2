// Stand-in for the engine's WWW and WWWForm (UnityEngine): real HTTP through HttpClient, sent to
// the base URL in the setting GAME_SERVER with the original path and query (never to the address
// the game names). Without GAME_SERVER the request fails at once. A coroutine waits for it with
// `yield return www;`: WWW is an IEnumerator that keeps running until the request is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IEnumerator
	{
		static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		volatile bool _isDone;
		byte[] _bytes = new byte[0];
		string _error;

		/// <summary>A GET request.</summary>
		public WWW(string url) : this(url, null, null)
		{
		}

		/// <summary>A POST of the form's fields.</summary>
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		/// <summary>A POST of postData (a GET when it is null) with the given headers.</summary>
		WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			string target = Redirect(url);
			if (target == null) {
				Finish(null, "GAME_SERVER is not set: no server to send the request to");
				return;
			}
			Task.Run(() => Send(target, postData, headers));
		}

		#region Results
		public bool isDone { get { return _isDone; } }

		public float progress { get { return _isDone ? 1f : 0f; } }

		/// <summary>Null when the request succeeded, else what went wrong (e.g. "404 Not Found").</summary>
		public string error { get { return _isDone ? _error : null; } }

		public byte[] bytes { get { return _isDone ? _bytes : new byte[0]; } }

		/// <summary>The response body as UTF-8 text (empty until done).</summary>
		public string text { get { return _isDone ? Encoding.UTF8.GetString(_bytes) : string.Empty; } }
		#endregion

		#region Sending
		/// <summary>The URL on GAME_SERVER with the same path and query, or null without GAME_SERVER.</summary>
		static string Redirect(string url)
		{
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server))
				return null;
			string pathAndQuery;
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri))
				pathAndQuery = uri.PathAndQuery;
			else
				pathAndQuery = url.StartsWith("/") ? url : "/" + url;
			return server.TrimEnd('/') + pathAndQuery;
		}

		async Task Send(string target, byte[] postData, Dictionary<string, string> headers)
		{
			try {
				using (var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target)) {
					string contentType = null;
					if (headers != null) {
						foreach (KeyValuePair<string, string> h in headers) {
							if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
								contentType = h.Value;
							else
								request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
					if (postData != null) {
						request.Content = new ByteArrayContent(postData);
						request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
					}
					using (HttpResponseMessage response = await _client.SendAsync(request)) {
						byte[] body = await response.Content.ReadAsByteArrayAsync();
						string failure = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
						Finish(body, failure);
					}
				}
			} catch (Exception e) {
				Finish(null, e.Message);
			}
		}

		void Finish(byte[] body, string failure)
		{
			_bytes = body ?? new byte[0];
			_error = failure;
			_isDone = true;
		}
		#endregion

		#region Waiting in a coroutine
		object IEnumerator.Current { get { return null; } }

		/// <summary>Keeps the coroutine waiting while the request runs.</summary>
		bool IEnumerator.MoveNext()
		{
			return !_isDone;
		}

		void IEnumerator.Reset()
		{
		}
		#endregion
	}

	/// <summary>Form fields for a POST, URL-encoded.</summary>
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
		}

		/// <summary>The Content-Type of the body.</summary>
		public Dictionary<string, string> headers {
			get {
				var h = new Dictionary<string, string>();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}

		/// <summary>The body to send.</summary>
		public byte[] data {
			get {
				var sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in _fields) {
					if (sb.Length > 0)
						sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}
}
