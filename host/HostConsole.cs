// The host's typed commands, one a line: click <object path>[#n], slide <object path>[#n] <0..1>,
// key <KeyCode>, type <text>, wait <seconds>, show, quit. Tests drive the game through the same class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class HostConsole
{
	private readonly TextWriter output;

	public HostConsole(TextWriter output)
	{
		this.output = output;
	}

	/// <summary>
	/// Runs one command and the frames it asks for. False when the host should stop.
	/// </summary>
	public bool Execute(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#"))
			return true;
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
		switch (command) {
		case "click":
			GameObject target = Find(argument);
			if (target == null) {
				output.WriteLine("no active object at " + argument);
			} else {
				// A uGUI button hears the click through its onClick, a uGUI toggle flips, an NGUI
				// object hears it through UICamera, which refuses it while the game has input off or
				// on an object whose collider is off.
				UnityEngine.UI.Button button = target.GetComponent<UnityEngine.UI.Button>();
				UnityEngine.UI.Toggle toggle = target.GetComponent<UnityEngine.UI.Toggle>();
				EngineHost.Step(() => {
					if (button != null)
						button.onClick.Invoke();
					else if (toggle != null)
						toggle.isOn = !toggle.isOn;
					else if (!UICamera.Click(target)) {
						Collider collider = target.GetComponent<Collider>();
						output.WriteLine((collider != null && !collider.enabled ? "its collider is off" : "input is off") + ": the click on " + argument + " is refused");
					}
				});
			}
			break;
		case "slide":
			// A drag sets the slider's value, which runs its onChange.
			int cut = argument.LastIndexOf(' ');
			GameObject bar = cut < 0 ? null : Find(argument.Substring(0, cut));
			float value;
			if (bar == null || bar.GetComponent<UISlider>() == null || !float.TryParse(argument.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				output.WriteLine("slide takes the path of an active slider and a value from 0 to 1");
			else
				EngineHost.Step(() => bar.GetComponent<UISlider>().value = value);
			break;
		case "key":
			KeyCode key;
			if (!Enum.TryParse(argument, true, out key)) {
				output.WriteLine("no key " + argument);
			} else {
				EngineHost.PressKey(key);
				EngineHost.Step();
				EngineHost.Step();
			}
			break;
		case "type":
			EngineHost.Step(() => UIInput.Type(argument));
			break;
		case "wait":
			float seconds;
			if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
				output.WriteLine("wait takes seconds");
			else
				EngineHost.RunSeconds(seconds);
			break;
		case "show":
			output.Write(Show());
			break;
		case "quit":
			return false;
		default:
			output.WriteLine("commands: click <object path>[#n], slide <object path>[#n] <0..1>, key <KeyCode>, type <text>, wait <seconds>, show, quit");
			break;
		}
		return !EngineHost.QuitRequested;
	}

	/// <summary>
	/// An active object by its path from a scene root ("UI Root/Panel-Menu/Button"), or by the end
	/// of such a path ("Panel-Menu/Button"); "#n" after the path names the n-th of the active
	/// objects there (from 1, in the order of the hierarchy), as show prints repeated paths.
	/// </summary>
	public static GameObject Find(string path)
	{
		int n;
		int hash = path.LastIndexOf('#');
		if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out n))
			n = 1;
		else
			path = path.Substring(0, hash);
		path = path.Trim('/');
		return Active().Where(t => PathOf(t) == path || PathOf(t).EndsWith("/" + path))
			.Select(t => t.gameObject).ElementAtOrDefault(n - 1);
	}

	/// <summary>
	/// Every active object, each root followed by its children in their order.
	/// </summary>
	static IEnumerable<Transform> Active()
	{
		return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
			.SelectMany(t => t.GetComponentsInChildren<Transform>());
	}

	public static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	/// <summary>
	/// The screen stand-in: the active panels (and canvases of the engine's built-in UI) with their
	/// visible labels, sprites and buttons.
	/// </summary>
	public static string Show()
	{
		var text = new StringBuilder();
		ILookup<string, Transform> paths = Active().ToLookup(t => PathOf(t));
		text.AppendLine("state: " + (ScreenHelper.Instance != null ? ScreenHelper.Instance.CurrentPanelState.ToString() : "-"));
		var panels = UnityEngine.Object.FindObjectsOfType<UIPanel>().Cast<Component>()
			.Concat(UnityEngine.Object.FindObjectsOfType<Canvas>())
			.Where(p => p.gameObject.activeInHierarchy)
			.OrderBy(p => PathOf(p.transform)).ToList();
		foreach (Component panel in panels) {
			text.AppendLine("[" + PathOf(panel.transform) + "]");
			foreach (Transform t in panel.GetComponentsInChildren<Transform>()) {
				if ((t.GetComponentInParent<UIPanel>() ?? (Component)t.GetComponentInParent<Canvas>()) != panel)
					continue;
				string item = Describe(t.gameObject, paths);
				if (item != null)
					text.AppendLine("  " + item);
			}
		}
		return text.ToString();
	}

	private static string Describe(GameObject go, ILookup<string, Transform> paths)
	{
		string path = PathOf(go.transform);
		List<Transform> same = paths[path].ToList();
		if (same.Count > 1)
			path += "#" + (same.IndexOf(go.transform) + 1);
		if (go.GetComponent<UIButton>() != null || go.GetComponent<JalririaSimpleButton>() != null
			|| go.GetComponent<GUIButton>() != null || go.GetComponent<UIToggle>() != null
			|| go.GetComponent<UnityEngine.UI.Button>() != null || go.GetComponent<UnityEngine.UI.Toggle>() != null)
			return "button " + path + Caption(go);
		UISlider slider = go.GetComponent<UISlider>();
		if (slider != null)
			return "slider " + path + " " + slider.value.ToString("0.##", CultureInfo.InvariantCulture);
		UILabel label = go.GetComponent<UILabel>();
		if (label != null && label.enabled && label.alpha > 0f && !string.IsNullOrEmpty(label.text))
			return "label \"" + label.text + "\"";
		UnityEngine.UI.Text uiText = go.GetComponent<UnityEngine.UI.Text>();
		if (uiText != null && !string.IsNullOrEmpty(uiText.text))
			return "label \"" + uiText.text + "\"";
		UISprite sprite = go.GetComponent<UISprite>();
		if (sprite != null && sprite.enabled && sprite.alpha > 0f && !string.IsNullOrEmpty(sprite.spriteName))
			return "sprite " + sprite.spriteName;
		return null;
	}

	private static string Caption(GameObject go)
	{
		UILabel label = go.GetComponentInChildren<UILabel>();
		UnityEngine.UI.Text uiText = go.GetComponentInChildren<UnityEngine.UI.Text>();
		string caption = label != null ? label.text : uiText != null ? uiText.text : null;
		return !string.IsNullOrEmpty(caption) ? " \"" + caption + "\"" : string.Empty;
	}
}
