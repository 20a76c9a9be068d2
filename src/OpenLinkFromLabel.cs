/*
 * Opens links from a text label: either the one under the last pointer position or, for controller
 * input, one of two named links. Controller focus highlights a named link by swapping its color
 * tag in the label text.
 */
using System;
using UnityEngine;

public class OpenLinkFromLabel : MonoBehaviour
{
	public void OnClick()
	{
		// Nothing opens when the click is not over a link.
		string urlAtPosition = this.label.GetUrlAtPosition(UICamera.lastWorldPosition);
		if (!string.IsNullOrEmpty(urlAtPosition))
		{
			Application.OpenURL(urlAtPosition);
		}
	}

	public void ControllerEnter(string value)
	{
		// The replace only has an effect when the label contains this exact markup; otherwise the
		// text is left as it was.
		if (value == "Terms of Use")
		{
			this.label.text = this.label.text.Replace("[u][AAAAFF][url=http://www.publisher.example/terms-use]Terms of Use [/u][/url][-]", "[u][1B90FF][url=http://www.publisher.example/terms-use]Terms of Use [/u][/url][-]");
		}
		else if (value == "Privacy Policy")
		{
			this.label.text = this.label.text.Replace("[AAAAFF][url=http://www.publisher.example/privacy][u]Privacy Policy[/u][/url][-]", "[1B90FF][url=http://www.publisher.example/privacy][u]Privacy Policy[/u][/url][-]");
		}
	}

	public void ControllerExit(string value)
	{
		if (value == "Terms of Use")
		{
			this.label.text = this.label.text.Replace("[u][1B90FF][url=http://www.publisher.example/terms-use]Terms of Use [/u][/url][-]", "[u][AAAAFF][url=http://www.publisher.example/terms-use]Terms of Use [/u][/url][-]");
		}
		else if (value == "Privacy Policy")
		{
			this.label.text = this.label.text.Replace("[1B90FF][url=http://www.publisher.example/privacy][u]Privacy Policy[/u][/url][-]", "[AAAAFF][url=http://www.publisher.example/privacy][u]Privacy Policy[/u][/url][-]");
		}
	}

	public void ControllerClick(string value)
	{
		// Values other than the two link names do nothing.
		if (value == "Terms of Use")
		{
			Application.OpenURL("http://www.publisher.example/terms-use");
		}
		else if (value == "Privacy Policy")
		{
			Application.OpenURL("http://www.publisher.example/privacy");
		}
	}

	public UILabel label;
}
