/*
 * One toggle per log type: it shows the type's name and reports each change, with that type, to
 * the log panel's callback.
 */
using UnityEngine;

using UnityEngine.UI;

public class KyyDebugLogTypeToggle : JalririaDebugUIElement
{
    [SerializeField] Toggle toggle;
    [SerializeField] Text label;

    public LogType logType;
    KyyDebugLogPanel.LogTypeTogglePressed callback;

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    public void Init(LogType logType, float width, KyyDebugLogPanel.LogTypeTogglePressed callback)
    {
        label.text = logType.ToString();
        this.logType = logType;
        this.callback = callback;
        // Clearing the listeners first lets Init run again without sending duplicate reports.
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(ToggleValueChanged);
    }

    public void ToggleValueChanged(bool val)
    {
        if (callback != null)
        {
            callback(logType, val);
        }
    }
}
