/*
 * Displays one "Loading" indicator at a time on the debug canvas, animating its dots until Remove
 * is called. When the animation stops, the loader can open a popup, reports the debug screen as
 * inactive, and destroys itself. Create and Remove share the static currentLoader, so a new loader
 * can be created only after the previous one's coroutine has finished.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Text;

public class KyyDebugLoader : JalririaDebugUIElement
{
    public delegate void LoadingComplete();

    /// <summary>
    /// Cleared only in RemoveLoader, at the end of the coroutine, not in Remove.
    /// </summary>
    static KyyDebugLoader currentLoader;

    [SerializeField] Text title;
    [SerializeField] Text rollingText;
    bool rolling;

    bool showPopupAtEnd;
    string popupTitle = string.Empty;
    string popupDescription = string.Empty;

    /// <summary>
    /// Logs an error and returns null if a loader still exists.
    /// </summary>
    public static KyyDebugLoader Create(string titleText)
    {
        if (currentLoader == null)
        {
            GameObject loader = Instantiate(Resources.Load("KyyDebug/Prefabs/Loader/Loader")) as GameObject;
            loader.transform.SetParent(KyyDebugCanvas.Instance.transform, false);

            KyyDebugLoader kdl = loader.GetComponent<KyyDebugLoader>();
            kdl.Setup(titleText);
            currentLoader = kdl;

            return kdl;
        }
        else
        {
            Debug.LogError("There already is a loader!");
            return null;
        }
    }
    public static void Remove()
    {
        Remove(string.Empty, string.Empty);
    }
    /// <summary>
    /// Only the flag is cleared here. The coroutine notices it after its current wait, up to about
    /// 0.3 s later. A popup is queued only when both strings are non-empty.
    /// </summary>
    public static void Remove(string popupTitle, string popupDescription)
    {
        if (currentLoader != null)
        {
            currentLoader.rolling = false;
            if (!string.IsNullOrEmpty(popupTitle) &&
                !string.IsNullOrEmpty(popupDescription))
            {
                currentLoader.showPopupAtEnd = true;
                currentLoader.popupTitle = popupTitle;
                currentLoader.popupDescription = popupDescription;
            }
        }
    }

    void Setup(string titleText)
    {
        // Marks the debug screen active for the loader's lifetime; the matching false is sent at
        // the end of RollingText.
        KyyDebugCanvas.Instance.DebugScreenActive(true);
        title.text = titleText;
        rolling = true;
        StartCoroutine(RollingText());
    }

    void RemoveLoader()
    {
        currentLoader = null;
        Destroy(gameObject);
    }
    
    /// <summary>
    /// Each pass waits at least 0.3 s of unscaled time, so the animation continues when
    /// Time.timeScale is 0. The text cycles through "Loading", "Loading.", "Loading..",
    /// "Loading..." and then starts over.
    /// </summary>
    IEnumerator RollingText()
    {
        int count = 0;
        string baseText = "Loading{0}";
        StringBuilder sb = new StringBuilder();
        while (rolling)
        {
            rollingText.text = string.Format(baseText, sb.ToString());
            for (float i = 0; i < 0.3f; i += Time.unscaledDeltaTime)
            {
                yield return null;
            }

            if (count < 3)
            {
                count++;
                sb.Append(".");
            }
            else
            {
                count = 0;
                sb.Remove(0, sb.Length);
            }
        }

        // One extra frame passes before the popup and teardown.
        yield return null;
        if (showPopupAtEnd)
        {
            JalririaDebugPopup.Create(popupTitle, popupDescription, null, new string[] { "OK" });
        }
        KyyDebugCanvas.Instance.DebugScreenActive(false);
        RemoveLoader();
    }
}
