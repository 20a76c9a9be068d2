/*
 * A single debug overlay canvas is loaded from a Resources prefab by Init and kept across scene
 * loads. In OnAwake the first instance claims the static slot, anchors the toggle button from the
 * settings, and builds one content panel and one title button per configured panel, then shows the
 * first panel. EnableUI and ToggleUI show or hide the title and content areas and notify the
 * registered activation callbacks. ActivatePanel switches between panels. An EventSystem is
 * created on enable and after each level load if none exists, so the UI can receive input.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using UnityEngine.EventSystems;

public class KyyDebugCanvas : JalririaDebugUIElement
{
    public delegate void KyyDebugCanvasActive(bool val);
    public delegate void TitleItemPressed(GameObject activate);

    /// <summary>
    /// Loaded in OnAwake and cloned once per configured content panel.
    /// </summary>
    GameObject titleButtonPrefab;
    [SerializeField] Image titlePanel;
    [SerializeField] Image contentPanel;
    [SerializeField] Image debugPanel;
    [SerializeField] Button debugButton;
    /// <summary>
    /// Instantiated content panels, in the same order as the title buttons that select them.
    /// </summary>
    List<GameObject> panels;

    static KyyDebugCanvas m_Instance;

    /// <summary>
    /// Unlike Instance, this check never creates the canvas.
    /// </summary>
    public static bool IsInitialized { get { return m_Instance != null; } }
    public static KyyDebugCanvas Instance
    {
        get
        {
            // Init does not assign m_Instance itself; the slot is filled by OnAwake of the
            // instantiated canvas.
            if (m_Instance == null)
            {
                Init();
            }

            return m_Instance;
        }
    }

    bool isEnabled;
    KyyDebugLogItem selectedItem;
    KyyDebugPanel activePanel;
    List<KyyDebugCanvasActive> activationCallbacks;

    public static void Init()
    {
        if (m_Instance != null)
        {
            return;
        }

        GameObject canvasPrefab = Resources.Load<GameObject>("KyyDebug/Prefabs/KyyDebugCanvas");
        // The exception is raised only in the editor.
        if (canvasPrefab == null && Application.isEditor)
        {
            throw new FileNotFoundException("Could not find KyyDebugCanvas in Resources, please run Tools/Debug/Setup Debugging!");
        }
        GameObject canvas = Instantiate(canvasPrefab) as GameObject;
        // Moves the canvas to the end of the root objects' sibling order.
        canvas.transform.SetAsLastSibling();
        DontDestroyOnLoad(canvas);
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    override protected void OnAwake()
    {
        // A second canvas destroys itself, so only the first one registers callbacks and panels.
        if (m_Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        m_Instance = this;
        titleButtonPrefab = Resources.Load<GameObject>("KyyDebug/Prefabs/Other/Title Button");
        panels = new List<GameObject>();
        
        SetupDebugButton();
        LoadPanels();

        // The first configured panel is shown by default; with no configured panels nothing is
        // activated.
        if (panels.Count > 0 && panels[0] != null)
        {
            ActivatePanel(panels[0]);
        }
        activationCallbacks = new List<KyyDebugCanvasActive>();
    }

    override protected void OnStart()
    {
        // The canvas starts hidden, and this call also sends false to any activation callbacks
        // already registered.
        EnableUI(false);
    }

    void OnEnable()
    {
        CheckForEventSystem();
    }
    /// <summary>
    /// A newly loaded scene may have no EventSystem, so the check runs again after every level
    /// load.
    /// </summary>
    void OnLevelWasLoaded(int id)
    {
        CheckForEventSystem();
    }

    void CheckForEventSystem()
    {
        // Both standalone and touch input modules are added, so mouse, keyboard and touch input
        // all reach the debug UI.
        if (EventSystem.current == null)
        {
            GameObject g = new GameObject();
            g.AddComponent<EventSystem>();
            g.AddComponent<StandaloneInputModule>();
            g.AddComponent<TouchInputModule>();
            g.name = "EventSystem";
        }
    }

    void SetupDebugButton()
    {
        // Anchors are fractions of the parent rect, and the width and height settings are used as
        // fractions. For example, TopRight with width 0.1 and height 0.05 gives anchorMin (0.9,
        // 0.95) and anchorMax (1, 1).
        RectTransform rt = debugButton.GetComponent<RectTransform>();
        if (rt != null)
        {
            switch (JalririaDebugSettings.Instance.debugButtonPosition)
            {
                case JalririaDebugSettings.DebugButtonPosition.TopLeft:
                    rt.anchorMin = new Vector2(0.0f, 1.0f - JalririaDebugSettings.Instance.debugButtonHeight);
                    rt.anchorMax = new Vector2(JalririaDebugSettings.Instance.debugButtonWidth, 1.0f);
                    break;
                case JalririaDebugSettings.DebugButtonPosition.TopRight:
                    rt.anchorMin = new Vector2(1.0f - JalririaDebugSettings.Instance.debugButtonWidth,
                                               1.0f - JalririaDebugSettings.Instance.debugButtonHeight);
                    rt.anchorMax = new Vector2(1.0f, 1.0f);
                    break;
                case JalririaDebugSettings.DebugButtonPosition.BottomLeft:
                    rt.anchorMin = new Vector2(0.0f, 0.0f);
                    rt.anchorMax = new Vector2(JalririaDebugSettings.Instance.debugButtonWidth,
                                               JalririaDebugSettings.Instance.debugButtonHeight);
                    break;
                case JalririaDebugSettings.DebugButtonPosition.BottomRight:
                    rt.anchorMin = new Vector2(1.0f - JalririaDebugSettings.Instance.debugButtonWidth,
                                               0.0f);
                    rt.anchorMax = new Vector2(1.0f, JalririaDebugSettings.Instance.debugButtonHeight);
                    break;
            }
        };

    }

    void LoadPanels()
    {
        // For each configured entry, its panel is cloned under the content area. The false
        // argument to SetParent keeps the prefab's local layout. The panel's Initialize runs
        // before its title button is wired, and the button calls ActivatePanel with that panel.
        foreach (JalririaDebugSettings.ContentPanel prefab in JalririaDebugSettings.Instance.contentPanels)
        {
            GameObject panel = Instantiate(prefab.panel) as GameObject;
            panel.transform.SetParent(contentPanel.transform, false);

            panels.Add(panel);

            JalririaDebugUIElement ui = panel.GetComponent<JalririaDebugUIElement>();
            ui.Initialize();

            GameObject titleItem = Instantiate(titleButtonPrefab) as GameObject;
            titleItem.transform.SetParent(titlePanel.transform, false);

            JalririaDebugTitleButton titleButton = titleItem.GetComponent<JalririaDebugTitleButton>();
            titleButton.Init(prefab.name, panel, ActivatePanel);
        }
    }


    /// <summary>
    /// Reading Instance can create the canvas as a side effect. Registering the same delegate a
    /// second time has no effect.
    /// </summary>
    public static void RegisterCanvasActiveDelegate(KyyDebugCanvasActive callback)
    {
        if (!Instance.activationCallbacks.Contains(callback))
        {
            Instance.activationCallbacks.Add(callback);
        }
    }

    public static void DeregisterCanvasActiveDelegate(KyyDebugCanvasActive callback)
    {
        // The m_Instance check avoids creating a canvas just to remove a callback.
        if (m_Instance != null && Instance.activationCallbacks.Contains(callback))
        {
            Instance.activationCallbacks.Remove(callback);
        }
    }

    public void ToggleUI()
    {
        // The flag is inverted before it is passed on, so EnableUI receives the new state.
        isEnabled = !isEnabled;
        EnableUI(isEnabled);
    }

    public void EnableUI(bool val)
    {
        // isEnabled is set before DebugScreenActive runs, so a call with false passes the guard
        // there and the callbacks are notified.
        isEnabled = val;
        contentPanel.gameObject.SetActive(val);
        titlePanel.gameObject.SetActive(val);
        FadeDebugPanelAlpha(isEnabled);

        if (activePanel != null)
        {
            // The last selected panel is activated on every call, including calls that hide the
            // UI.
            activePanel.Activate();
        }

        DebugScreenActive(val);
    }

    public void DebugScreenActive(bool val)
    {
        // A false notification is dropped while the UI is open. For example, when a loader
        // finishes with the canvas shown, callbacks do not hear false; they hear it only when the
        // UI itself is hidden.
        if (!val && isEnabled)
        {
            return;
        }

        foreach (var callback in activationCallbacks)
        {
            if (callback != null)
            {
                callback(val);
            }
        }
    }

    public void ActivatePanel(GameObject go)
    {
        // The matching panel is turned on and every other panel is turned off. activePanel changes
        // only when the matching panel has a KyyDebugPanel.
        foreach (GameObject panel in panels)
        {
            if (go == panel)
            {
                panel.SetActive(true);

                KyyDebugPanel p = panel.GetComponent<KyyDebugPanel>();
                if (p != null)
                {
                    p.Activate();
                    activePanel = p;
                }
            }
            else
            {
                panel.SetActive(false);
            }
        }
    }

    void FadeDebugPanelAlpha(bool val)
    {

    }
}
