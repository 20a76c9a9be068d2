// The host's typed commands, one a line: click <object path>, key <KeyCode>, type <text>,
// wait <seconds>, show, quit. Tests drive the game through the same class.
using System;
using System.Collections.Generic;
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
				// A button of the engine's built-in UI gets its click from the event system.
				UnityEngine.UI.Button uiButton = target.GetComponent<UnityEngine.UI.Button>();
				if (uiButton != null)
					uiButton.onClick.Invoke();
				else
					UICamera.Click(target);
				EngineHost.Step();
			}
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
			UIInput.Type(argument);
			EngineHost.Step();
			break;
		case "wait":
			float seconds;
			if (!float.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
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
			output.WriteLine("commands: click <object path>, key <KeyCode>, type <text>, wait <seconds>, show, quit");
			break;
		}
		return !EngineHost.QuitRequested;
	}

	/// <summary>
	/// An active object by its path from a scene root ("UI Root/Panel-Menu/Button"), or by the end
	/// of such a path ("Panel-Menu/Button").
	/// </summary>
	public static GameObject Find(string path)
	{
		path = path.Trim('/');
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			if (!t.gameObject.activeInHierarchy)
				continue;
			string full = PathOf(t);
			if (full == path || full.EndsWith("/" + path))
				return t.gameObject;
		}
		return null;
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
				string item = Describe(t.gameObject);
				if (item != null)
					text.AppendLine("  " + item);
			}
		}
		return text.ToString();
	}

	private static string Describe(GameObject go)
	{
		string path = PathOf(go.transform);
		if (go.GetComponent<UIButton>() != null || go.GetComponent<JalririaSimpleButton>() != null
			|| go.GetComponent<GUIButton>() != null || go.GetComponent<UIToggle>() != null
			|| go.GetComponent<UnityEngine.UI.Button>() != null)
			return "button " + path + Caption(go);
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
