// Stands in for NGUI's UILabel: its text (with the custom modifier), alignment, overflow and the [url=...] links in it.
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
	public enum Modifier { None, ToUppercase, ToLowercase, Custom = 255 }

	public delegate string ModifierFunc (string s);

	[SerializeField] string mText = "";
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] int mFontSize = 16;
	[System.NonSerialized] string mProcessed;

	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
	public Modifier modifier = Modifier.None;
	public int spacingY = 0;

	[System.NonSerialized] ModifierFunc mCustomModifier;

	/// <summary>Setting it makes the modifier Custom; it is applied whenever the text is set.</summary>
	public ModifierFunc customModifier
	{
		get { return mCustomModifier; }
		set { mCustomModifier = value; modifier = value != null ? Modifier.Custom : Modifier.None; }
	}

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			mProcessed = Modify(mText);
			if (mOverflow == Overflow.ResizeHeight) FitHeight();
		}
	}

	/// <summary>The text as printed: after the modifier.</summary>
	public string processedText { get { return mProcessed ?? Modify(mText); } }

	public int fontSize { get { return mFontSize; } set { mFontSize = value; } }

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; if (value == Overflow.ResizeHeight) FitHeight(); }
	}

	string Modify (string s)
	{
		switch (modifier)
		{
			case Modifier.ToUppercase: return s.ToUpperInvariant();
			case Modifier.ToLowercase: return s.ToLowerInvariant();
			case Modifier.Custom: return mCustomModifier != null ? mCustomModifier(s) : s;
		}
		return s;
	}

	static readonly Regex Markup = new Regex(@"\[(url=[^\]]*|/url|[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup|c|/c)\]");

	/// <summary>Lines the printed text takes at this width, half the font size a character.</summary>
	int LineCount ()
	{
		int perLine = Mathf.Max(1, width * 2 / Mathf.Max(1, mFontSize));
		int lines = 0;
		foreach (string line in Markup.Replace(processedText, "").Split('\n'))
			lines += Mathf.Max(1, (line.Length + perLine - 1) / perLine);
		return lines;
	}

	void FitHeight ()
	{
		height = LineCount() * (mFontSize + spacingY);
	}

	/// <summary>
	/// The address of the [url=...] link under the position. Each visible character (markup left
	/// out) is one unit wide, counted from the label's left edge at x 0.
	/// </summary>
	public string GetUrlAtPosition (Vector3 worldPos)
	{
		int index = Mathf.FloorToInt(worldPos.x);
		if (index < 0) return null;

		string s = processedText;
		int visible = 0;
		string url = null;
		int pos = 0;
		while (pos < s.Length)
		{
			Match m = Markup.Match(s, pos);
			int end = m.Success ? m.Index : s.Length;
			if (index < visible + (end - pos)) return url;
			visible += end - pos;
			if (!m.Success) break;
			string tag = m.Groups[1].Value;
			if (tag.StartsWith("url=")) url = tag.Substring(4);
			else if (tag == "/url") url = null;
			pos = m.Index + m.Length;
		}
		return null;
	}

	public override string ScreenText ()
	{
		string t = processedText;
		return t.Length > 0 ? "\"" + t + "\"" + AlphaText() : base.ScreenText();
	}
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }
}
