// Stand-in for NGUI's NGUIText: text helpers (here only stripping the inline markup).
using System;
using System.Text;

/// <summary>
/// Text helpers. NGUI labels allow inline markup in square brackets: colours [rrggbb] or [rrggbbaa],
/// [-] to end a colour, [b] [i] [u] [s] [sub] [sup] [c] and their closing tags, [url=...] and [/url].
/// </summary>
public static class NGUIText
{
	/// <summary>The text without its markup.</summary>
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ) {
			int length = text[i] == '[' ? SymbolLength(text, i) : 0;
			if (length > 0) {
				i += length;
				continue;
			}
			sb.Append(text[i]);
			++i;
		}
		return sb.ToString();
	}

	/// <summary>Length of the markup tag starting at index, or 0 if there is none.</summary>
	public static int SymbolLength(string text, int index)
	{
		int close = text.IndexOf(']', index);
		if (close < 0) return 0;
		string tag = text.Substring(index + 1, close - index - 1);
		if (IsSymbol(tag)) return close - index + 1;
		return 0;
	}

	static bool IsSymbol(string tag)
	{
		switch (tag) {
			case "-": case "b": case "i": case "u": case "s": case "c": case "sub": case "sup":
			case "/b": case "/i": case "/u": case "/s": case "/c": case "/sub": case "/sup": case "/url":
				return true;
		}
		if (tag.StartsWith("url=")) return true;
		if (tag.Length == 6 || tag.Length == 8) {
			foreach (char ch in tag)
				if (!Uri.IsHexDigit(ch)) return false;
			return true;
		}
		return false;
	}

	/// <summary>The first [url=...] link of the text, or null.</summary>
	public static string FirstUrl(string text)
	{
		if (string.IsNullOrEmpty(text)) return null;
		int start = text.IndexOf("[url=");
		if (start < 0) return null;
		int close = text.IndexOf(']', start);
		if (close < 0) return null;
		return text.Substring(start + 5, close - start - 5);
	}
}
