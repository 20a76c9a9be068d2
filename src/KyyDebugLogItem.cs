/*
 * A button in the log list that shows the date, time and message of one log entry. Its label and
 * button colors come from the settings entry for that log type, and a click passes the item to the
 * panel's delegate. The same item can be re-initialized when the panel reuses it for another log.
 */
using UnityEngine;
using UnityEngine.UI;

public class KyyDebugLogItem : JalririaDebugUIElement
{
    [SerializeField] Text label;
    [SerializeField] Button btn;

    public KyyDebugLogHandler.Log Log { get { return mLog; } }

    KyyDebugLogPanel.DebugLogPressed del;
    KyyDebugLogHandler.Log mLog;

    public void Init(KyyDebugLogHandler.Log log, KyyDebugLogPanel.DebugLogPressed del)
    {
        mLog = log;
        // The date and time are formatted with the current culture's short patterns and appear on
        // the first line, with the message below.
        label.text = string.Format("{0} {1}\n{2}", log.dateTime.ToShortDateString(),
                                                log.dateTime.ToShortTimeString(),
                                                log.logString);

        // Clearing the listeners first stops a reused item from calling back more than once per
        // click.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(LogPressed);

        this.del = del;

        SetupColors();
    }

    void SetupColors()
    {
        JalririaDebugSettings.LogColor color = JalririaDebugSettings.GetLogColorForType(mLog.logType);
        label.color = color.m_NormalColor;

        // The ColorBlock is built fresh, so every state color, the fade duration and the
        // multiplier come from the type's settings entry.
        ColorBlock cb = new ColorBlock();
        cb.normalColor = color.m_NormalColor;
        cb.highlightedColor = color.m_HighlightedColor;
        cb.pressedColor = color.m_PressedColor;
        cb.disabledColor = color.m_DisabledColor;
        cb.fadeDuration = color.fadeDuration;
        cb.colorMultiplier = color.colorMultiplier;


        btn.colors = cb;
    }

    public void LogPressed()
    {
        if (del != null)
        {
            del(this);
        }
    }

    public override void SetupLandscape()
    {
        base.SetupLandscape();
    }


    public override void SetupPortrait()
    {
        base.SetupPortrait();
    }
}
