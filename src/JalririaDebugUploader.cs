/*
 * Posts a titled, typed data string as a form to the logger URL from the settings. It uses a
 * throwaway object that is kept across scene loads. A coroutine waits for the request and reports
 * its error to the optional callback. It then swaps the optional loader for a success or failure
 * message and destroys the object.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Uploader class for uploading data to the url in JalririaDebug settings loggerURL =>
/// </summary>
public class JalririaDebugUploader : MonoBehaviour
{
	public delegate void UploadCompleted(string error);

	private UploadCompleted del;
	private KyyDebugLoader loader;

	/// <summary>
	/// Dynamically creates the uploader and once its done uploading it destroys itself.
	/// </summary>
	public static void Upload(string type, string data, bool showLoader = true, UploadCompleted del = null)
	{
		var uploaderObject = new GameObject ();
		uploaderObject.name = "Uploader";
		DontDestroyOnLoad (uploaderObject);

		var uploader = uploaderObject.AddComponent<JalririaDebugUploader> ();
		if (showLoader) {
			uploader.loader = KyyDebugLoader.Create ("Uploading");
		}
		uploader.del = del;
		uploader.UploadData (type, data);
	}

	public void UploadData(string type, string data)
	{
		string url = JalririaDebugSettings.Instance.loggerURL;

		WWWForm form = new WWWForm();
		
		form.AddField("title", JalririaDebugSettings.Instance.productName);
		form.AddField("type", type);
		form.AddField("data", data);

		WWW www = new WWW(url, form);
		StartCoroutine(WaitForRequest(www));
	}

	IEnumerator WaitForRequest(WWW www)
	{
		yield return www;

		if (del != null) {
			// The callback runs before the loader message and receives the request's error text;
			// the check below treats a null or empty error as success.
			del(www.error);
		}
		
		if (loader != null) {
			if (!string.IsNullOrEmpty (www.error)) {
				KyyDebugLoader.Remove ("Upload failed", www.error);
			} else {
				KyyDebugLoader.Remove ("Upload finished", "Data uploaded successfully");
			}
		}

		Destroy (gameObject);
	}
}
