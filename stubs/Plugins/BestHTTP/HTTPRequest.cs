// Stand-in for the BestHTTP library's HTTPRequest: a real HTTP request (System.Net.Http) sent to
// the base URL in the setting GAME_SERVER, keeping the original path and query. The answer is
// delivered on the game's main thread (see HTTPManager): the callback runs then, and a coroutine
// that yields the request (it is an IEnumerator) resumes then.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BestHTTP
{
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest : IEnumerator
	{
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		// Written by the background task, read on the main thread once the request is queued.
		private HTTPResponse pendingResponse;
		private Exception pendingException;
		private bool finished;

		internal Uri Uri { get; private set; }

		internal HTTPMethods MethodType { get; private set; }

		internal OnRequestFinishedDelegate Callback { get; private set; }

		/// <summary>
		/// The request body, sent as is.
		/// </summary>
		public byte[] RawData { get; set; }

		/// <summary>
		/// The answer; null until the request finishes, and null if it failed (the reason is
		/// logged as a warning).
		/// </summary>
		public HTTPResponse Response { get; private set; }

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null)
		{
		}

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods method) : this(uri, method, null)
		{
		}

		private HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = method;
			Callback = callback;
		}

		/// <summary>
		/// Adds a header value (a header may have several).
		/// </summary>
		public void AddHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>
		/// Sets a header, replacing any value it had.
		/// </summary>
		public void SetHeader(string name, string value)
		{
			headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			AddHeader(name, value);
		}

		internal IEnumerable<KeyValuePair<string, string>> Headers
		{
			get { return headers; }
		}

		public HTTPRequest Send()
		{
			HTTPManager.SendRequest(this);
			return this;
		}

		#region Background side
		internal void SetResult(HTTPResponse response)
		{
			pendingResponse = response;
		}

		internal void SetError(Exception exception)
		{
			pendingException = exception;
		}
		#endregion

		/// <summary>
		/// Main thread: publishes the answer and runs the callback.
		/// </summary>
		internal void Finish()
		{
			Response = pendingResponse;
			finished = true;
			if (pendingException != null) {
				Debug.LogWarning("HTTP " + MethodType + " " + Uri + " failed: " + pendingException.Message);
			}
			if (Callback != null) {
				Callback(this, Response);
			}
		}

		#region IEnumerator (a coroutine can wait for the request)
		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			HTTPManager.DeliverFinished();
			return !finished;
		}

		public void Reset()
		{
		}
		#endregion
	}
}
