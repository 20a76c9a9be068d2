/*
 * The base for the debug canvas content panels. Activate is called by the canvas when a panel is
 * shown and does nothing by default. UploadData sends non-empty data through the uploader, and
 * UploadCompleted logs success or the error text.
 */
using UnityEngine;

public class KyyDebugPanel : JalririaDebugUIElement
{
    public virtual void Activate()
    {

    }

    protected virtual void UploadData(string type, string data)
    {
        // Empty or null data is skipped without an upload or any log message.
        if (!string.IsNullOrEmpty(data))
        {
            JalririaDebugUploader.Upload(type, data, true, UploadCompleted);
        }
    }

    protected virtual void UploadCompleted(string error)
    {
        if (string.IsNullOrEmpty(error))
        {
            Debug.Log("Upload successful");
        }
        else
        {
            Debug.LogError(string.Format("Error in upload: {0}", error));
        }
    }
}
