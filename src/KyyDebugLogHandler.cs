/*
 * Keeps every message delivered through LogCallbackHandler in memory, stamped with UTC time and
 * the loaded scene name, and forwards each one to the registered LogAdded callbacks. The static
 * accessors work on the single _instance and provide time-sorted, count-limited views for display,
 * a limited set for upload, and a CSV export. Most accessors require that a handler exists.
 * RegisterForLogs creates one on the nearest Canvas above the callback's owner when none does.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class KyyDebugLogHandler : MonoBehaviour
{
    public delegate void LogAdded(Log log);

    public struct Log
    {
        public DateTime dateTime;
        public string logString;
        public string stackTrace;
        public LogType logType;
        public string scene;
    }

    List<Log> logs;
    List<LogAdded> logAddedDelegates;
    
    static KyyDebugLogHandler _instance;

    void Awake()
    {
        // Each handler that wakes overwrites the static slot, so the most recent one serves the
        // static calls.
        _instance = this;
        logs = new List<Log>();
        logAddedDelegates = new List<LogAdded>();
    }

    void OnEnable()
    {
        // Logs are captured only while the component is enabled.
        LogCallbackHandler.RegisterLogCallback(HandleLog);
    }

    void OnDisable()
    {
        LogCallbackHandler.RemoveLogCallback(HandleLog);
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // The log is stored before the callbacks run, so any callback that queries GetLogs already
        // sees it.
        Log log = AddLog(logString, stackTrace, type);

        foreach (LogAdded added in logAddedDelegates)
        {
            if (added != null)
            {
                added(log);
            }
        }
    }

    Log AddLogToList(string logString, string stackTrace, LogType type)
    {
        Log newLog = new Log();
        newLog.dateTime = DateTime.UtcNow;
        newLog.logString = logString;
        newLog.stackTrace = stackTrace;
        newLog.logType = type;
        newLog.scene = Application.loadedLevelName;

        logs.Add(newLog);

        return newLog;
    }

    public static Log AddLog(string logString, string stackTrace, LogType type)
    {
        return _instance.AddLogToList(logString, stackTrace, type);
    }

    public static void RegisterForLogs(LogAdded callback)
    {
        if (_instance == null)
        {
            // Target is the object the delegate's method is bound to. A static method or an owner
            // that is neither a MonoBehaviour nor a GameObject leaves no handler, and the callback
            // is not registered.
            if (callback.Target is MonoBehaviour)
            {
                // A Canvas is required on the owner or one of its ancestors, because the handler
                // is added to that Canvas's GameObject.
                _instance = FindInParents<Canvas>(((MonoBehaviour)callback.Target).gameObject).gameObject.AddComponent<KyyDebugLogHandler>();
                _instance.enabled = true;
            }
            else if (callback.Target is GameObject)
            {
                _instance = FindInParents<Canvas>(callback.Target as GameObject).gameObject.AddComponent<KyyDebugLogHandler>();
                _instance.enabled = true;
            }
            else
            {
                return;
            }
        }

        if (!_instance.logAddedDelegates.Contains(callback))
        {
            _instance.logAddedDelegates.Add(callback);
        }
    }

    /// <summary>
    /// Checks the object itself, then each ancestor in turn, and returns the nearest match. Returns
    /// null when go is null or no match exists.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        
        var comp = go.GetComponent<T>();

        if (comp == null)
        {
            Transform t = go.transform.parent;
            while (t != null && comp == null)
            {
                comp = t.gameObject.GetComponent<T>();
                t = t.parent;
            }
        }

        return comp;
    }

    public static List<Log> GetLogs()
    {
        // Returns a copy, so callers cannot change the stored list.
        return new List<Log>(_instance.logs);
    }

    public static List<Log> GetLogs(List<LogType> types, int limit = 0)
    {
        // Matching logs are sorted oldest first, and the newest ones are kept. limit 0 means the
        // shownLogItems setting, and the result never exceeds that setting or the match count. For
        // example, with 50 matches and shownLogItems 20: limit 0 or 100 yields the newest 20, and
        // limit 5 yields the newest 5, still oldest first.
        List<Log> requestedLogs = new List<KyyDebugLogHandler.Log>(_instance.logs.FindAll(x => { return types.Contains(x.logType); }));
        if (requestedLogs.Count > 0)
        {
            requestedLogs.Sort(CompareTime);
            if (limit == 0)
            {
                limit = JalririaDebugSettings.Instance.shownLogItems;
            }
            if (limit > requestedLogs.Count)
            {
                limit = requestedLogs.Count;
            }

            limit = Mathf.Min(limit, JalririaDebugSettings.Instance.shownLogItems);
            
            requestedLogs = requestedLogs.GetRange(requestedLogs.Count - limit, limit);

            return requestedLogs;
        }
        else
        {
            return requestedLogs;
        }
    }

    public static List<Log> GetLogsForUpload()
    {
        List<Log> requestedLogs = new List<KyyDebugLogHandler.Log>(_instance.logs);
        if (requestedLogs.Count > 0)
        {
            requestedLogs.Sort(CompareTime);

            // Keeps the newest maxUploadedLogs entries, or all of them if there are fewer.
            int limit = Mathf.Min(requestedLogs.Count, JalririaDebugSettings.Instance.maxUploadedLogs);

            requestedLogs = requestedLogs.GetRange(requestedLogs.Count - limit, limit);
            
            return requestedLogs;
        }
        else
        {
            return requestedLogs;
        }
    }

    static int CompareTime(Log a, Log b)
    {
        return a.dateTime.CompareTo(b.dateTime);
    }

    /// <summary>
    /// CSV with a platform/device line, a header and one row per log. Fields are quoted and
    /// embedded quotes are doubled.
    /// </summary>
    public static string ConvertLogsToString()
    {
        StringBuilder sb = new StringBuilder();
        // The device line is padded with an empty fifth field so it matches the five-column
        // header.
        sb.Append(string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\"\n", "Platform", JalririaDebugSettings.GetPlatform(), "Device", JalririaDebugSettings.GetDevice(), string.Empty));
        sb.Append(string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\"\n", "Time", "LogType", "LogString", "StackTrace", "Scene"));
        foreach (Log log in GetLogsForUpload())
        {
            // Date and time share one column and are UTC, as stored. Text fields are trimmed
            // before their quotes are doubled.
            sb.Append(string.Format("\"{0} {1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\"\n", 
                                                                            log.dateTime.ToString("yyyy-MM-dd").Trim(),
                                                                            log.dateTime.ToString("HH:mm:ss").Trim(),
                                                                            log.logType.ToString().Trim(),
                                                                            log.logString.Trim().Replace("\"", "\"\""),
                                                                            log.stackTrace.Trim().Replace("\"", "\"\""),
                                                                            log.scene.Trim().Replace("\"", "\"\"")));
        }

        return sb.ToString();
    }

    public static bool AreThereLogs()
    {
        // Unlike the other accessors, this one returns false instead of needing a handler to
        // exist.
        if (_instance != null && _instance.logs.Count > 0)
        {
            return true;
        }

        return false;
    }
}
