/*
 * A content panel that lists logs of the selected types, with one toggle per type and a
 * stack-trace view for the selected entry. Initialize must run before use: it loads the prefabs,
 * copies the type lists from the settings, builds the toggles, registers for new logs and fills
 * the list from stored history. List items are pooled and capped at shownLogItems. A new log of an
 * alerted type opens the canvas on this panel and selects that entry. SendLogs uploads the CSV
 * export.
 */
using UnityEngine;
using System.Collections.Generic;


public class KyyDebugLogPanel : KyyDebugPanel
{
    public delegate void DebugLogPressed(KyyDebugLogItem dgi);
    public delegate void LogTypeTogglePressed(LogType lt, bool val);

    GameObject logButtonPrefab;
    GameObject toggleButtonPrefab;

    [SerializeField] Transform logList;
    [SerializeField] Transform logTypeToggles;
    [SerializeField] Transform unusedLogItemContainer;
    
    [SerializeField] UnityEngine.UI.Text stackTrace;

    [SerializeField] UnityEngine.UI.ScrollRect listScrollRect;
    
    KyyDebugLogItem selectedItem;

    List<KyyDebugLogItem> logItems;
    List<KyyDebugLogItem> unusedLogItems;
    List<LogType> loggedTypes;
    List<LogType> alertedLogTypes;

    float toggleRectWidth;

    protected override void OnAwake()
    {
        // The width is measured once, before base.OnAwake, and later divided equally among the
        // type toggles.
        toggleRectWidth = (logTypeToggles as RectTransform).rect.width;

        base.OnAwake();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public override void Initialize()
    {
        logButtonPrefab = Resources.Load<GameObject>("KyyDebug/Prefabs/Other/Log Button");
        toggleButtonPrefab = Resources.Load<GameObject>("KyyDebug/Prefabs/Other/Toggle Button");

        loggedTypes = new List<LogType>(JalririaDebugSettings.Instance.loggedTypes);
        alertedLogTypes = new List<LogType>(JalririaDebugSettings.Instance.alertedLogTypes);
        logItems = new List<KyyDebugLogItem>();
        unusedLogItems = new List<KyyDebugLogItem>();

        AddLogTypeToggles();

        KyyDebugLogHandler.RegisterForLogs(LogAdded);
        RefreshLogs();

        base.Initialize();
    }

    public override void Activate()
    {
        UpdateScrollRectPosition();
        base.Activate();
    }

    void AddLogTypeToggles()
    {
        // Any existing children are removed before rebuilding. Destroy takes effect at the end of
        // the frame, so destroying during the loop does not disturb the iteration.
        foreach (Transform t in logTypeToggles)
        {
            GameObject.Destroy(t.gameObject);
        }
        
        // Gives each toggle an equal share; for example, 300 units across 3 types gives 100 each.
        float width = (float)toggleRectWidth / loggedTypes.Count;

        foreach (LogType lt in loggedTypes)
        {
            CreateLogTypeToggle(lt, width);
        }
    }

    public void ClearLogs()
    {
        // The list is copied to an array because RemoveListItem removes entries from logItems
        // during the loop.
        KyyDebugLogItem[] localLogItems = logItems.ToArray();
        for (int i = 0; i < localLogItems.Length; ++i)
        {
            RemoveListItem(localLogItems[i]);
        }

        logItems.Clear();
    }

    public void LogAdded(KyyDebugLogHandler.Log log)
    {
        // Only types currently toggled on produce list items, so an alerted type opens the panel
        // only while it is also logged.
        if (loggedTypes.Contains(log.logType))
        {
            KyyDebugLogItem dgi = CreateListItem(log);
            if (alertedLogTypes.Contains(log.logType))
            {
                KyyDebugCanvas.Instance.EnableUI(true);
                KyyDebugCanvas.Instance.ActivatePanel(gameObject);
                SelectItem(dgi);
            }

            UpdateScrollRectPosition();
        }
    }

    void RefreshLogs()
    {
        ClearLogs();
        // With the default limit, this rebuilds the list from the newest stored logs, up to
        // shownLogItems.
        List<KyyDebugLogHandler.Log> logs = KyyDebugLogHandler.GetLogs(loggedTypes);
        foreach (KyyDebugLogHandler.Log log in logs)
        {
            CreateListItem(log);
        }

        UpdateScrollRectPosition();
    }

    void UpdateScrollRectPosition()
    {
        // Layout is forced before setting the position, so newly added items are counted. Position
        // 0 scrolls to the bottom, where the newest item is; the second update applies the scroll.
        Canvas.ForceUpdateCanvases();
        listScrollRect.verticalNormalizedPosition = 0;
        Canvas.ForceUpdateCanvases();
    }

    KyyDebugLogItem CreateListItem(KyyDebugLogHandler.Log log)
    {
        GameObject go;

        // An item is taken from the pool first. A new one is instantiated while under the cap.
        // Otherwise the oldest visible item, logItems[0], is recycled. For example, with a cap of
        // 20 and 20 items shown, the oldest entry moves to the end with the new log.
        if (unusedLogItems.Count > 0)
        {
            go = unusedLogItems[0].gameObject;
            unusedLogItems.RemoveAt(0);
        }
        else if (logItems.Count < JalririaDebugSettings.Instance.shownLogItems)
        {
            go = Instantiate(logButtonPrefab) as GameObject;
        }
        else
        {
            go = logItems[0].gameObject;
            go.transform.SetParent(unusedLogItemContainer);
            logItems.RemoveAt(0);
        }

        go.SetActive(true);
        // Reparenting places the item last among logList's children, matching its position at the
        // end of logItems.
        go.transform.SetParent(logList);

        KyyDebugLogItem dgi = go.GetComponent<KyyDebugLogItem>();
        dgi.Init(log, LogPressed);

        logItems.Add(dgi);
        return dgi;
    }

    bool RemoveListItem(Transform t)
    {
        KyyDebugLogItem comp = t.GetComponent<KyyDebugLogItem>();
        if (comp != null)
        {
            return RemoveListItem(comp);
        }

        return false;
    }

    bool RemoveListItem(KyyDebugLogItem item)
    {
        if (item != null)
        {
            if (logItems.Contains(item))
            {
                logItems.Remove(item);
            }

            // The item is returned to the pool hidden, ready for CreateListItem to reuse.
            unusedLogItems.Add(item);
            item.transform.SetParent(unusedLogItemContainer);
            item.gameObject.SetActive(false);
            return true;
        }

        return false;
    }

    KyyDebugLogTypeToggle CreateLogTypeToggle(LogType logType, float width)
    {
        GameObject go = Instantiate(toggleButtonPrefab) as GameObject;
        go.transform.SetParent(logTypeToggles, false);

        KyyDebugLogTypeToggle toggle = go.GetComponent<KyyDebugLogTypeToggle>();
        toggle.Init(logType, width, LogTypeToggleItemPressed);
        return toggle;
    }

    /// <summary>
    /// Updates the logged types, then rebuilds the list from stored history. Hidden types also stop
    /// producing items for new logs.
    /// </summary>
    public void LogTypeToggleItemPressed(LogType logType, bool val)
    {
        if (val)
        {
            if (!loggedTypes.Contains(logType))
            {
                loggedTypes.Add(logType);
            }
        }
        else
        {
            if (loggedTypes.Contains(logType))
            {
                loggedTypes.Remove(logType);
            }
        }

        RefreshLogs();
    }

    public void LogPressed(KyyDebugLogItem dgi)
    {
        SelectItem(dgi);
    }

    public void SelectItem(KyyDebugLogItem item)
    {
        selectedItem = item;
        // Shows the stack trace of the selected entry.
        stackTrace.text = selectedItem.Log.stackTrace;
    }

    public void SendLogs()
    {
        if (KyyDebugLogHandler.AreThereLogs())
        {
            string data = KyyDebugLogHandler.ConvertLogsToString();
            UploadLogs(data);
        }
    }

    void UploadLogs(string logsAsString)
    {
        if (!string.IsNullOrEmpty(logsAsString))
        {
            // Sends the export with the "csv" type; the result is logged by the base
            // UploadCompleted.
            JalririaDebugUploader.Upload("csv", logsAsString, true, UploadCompleted);
        }
    }

    protected override void UploadCompleted(string error)
    {
        base.UploadCompleted(error);
    }
}
