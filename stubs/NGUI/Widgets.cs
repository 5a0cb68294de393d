// Stand-in for the NGUI plug-in: widgets (UIWidget, UILabel, UISprite, UISlicedSprite, UITexture), UIPanel,
// UIAtlas and UIFont. Nothing is drawn; widgets keep their values and fonts measure text.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;
	UIPanel mPanel;

	public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

	// The nearest UIPanel on this object or up its parents.
	public UIPanel panel { get { if (mPanel == null) CreatePanel(); return mPanel; } }

	public void RemoveFromPanel() { mPanel = null; }

	public void CreatePanel()
	{
		for (Transform t = transform; t != null && mPanel == null; t = t.parent)
			mPanel = t.GetComponent(typeof(UIPanel)) as UIPanel;
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public UIFont font;

	// Size in lines of font.size pixels, the same for any font (or none); colour tags are not counted.
	public Vector2 relativeSize
	{
		get { return UIFont.Measure(text, true); }
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UISlicedSprite : UISprite { }

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
	public bool widgetsAreStatic;

	// Nothing is drawn, so a rebuild request has nothing to do.
	public void ForceUpdate() { }
}

public class UIAtlas : MonoBehaviour
{
	public class Sprite { public string name; }
	public List<Sprite> spriteList = new List<Sprite>();
}

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None }

	// Width of one character in lines (the stand-in's fixed advance).
	const float Advance = 0.5f;
	public int size = 16;

	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle) { return Measure(text, encoding); }

	// Relative units, so the same for every font: width = longest line's characters x Advance,
	// height = number of lines; with encoding, [rrggbb] and [-] tags are skipped.
	internal static Vector2 Measure(string text, bool encoding)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		int longest = 0, lines = 1, count = 0;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c == '\n') { lines++; count = 0; continue; }
			if (encoding && c == '[')
			{
				int tag = TagLength(text, i);
				if (tag > 0) { i += tag - 1; continue; }
			}
			if (++count > longest) longest = count;
		}
		return new Vector2(longest * Advance, lines);
	}

	static int TagLength(string text, int i)
	{
		if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') return 3;
		if (i + 7 >= text.Length || text[i + 7] != ']') return 0;
		for (int k = 1; k <= 6; k++)
			if (!System.Uri.IsHexDigit(text[i + k])) return 0;
		return 8;
	}
}
