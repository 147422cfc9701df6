// Headless stand-in for the Unity engine API: the TextMeshPro and TextCore members the scripts use (empty glyph tables, text held without drawing).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace UnityEngine.TextCore
{
	public struct GlyphRect
	{
		public int x { get; set; }
		public int y { get; set; }
		public int width { get; set; }
		public int height { get; set; }
	}

	public struct GlyphMetrics
	{
		public float horizontalBearingX { get; set; }
		public float horizontalBearingY { get; set; }
		public float horizontalAdvance { get; set; }
	}

	public class Glyph
	{
		public GlyphRect glyphRect { get; set; }
		public GlyphMetrics metrics { get; set; }
	}
}

namespace TMPro
{
	public class TMP_TextElement
	{
		public uint unicode { get; set; }
		public Glyph glyph { get; set; }
	}

	public class TMP_Character : TMP_TextElement { }

	public class TMP_FontAsset : Object
	{
		public Dictionary<uint, TMP_Character> characterLookupTable { get; } = new Dictionary<uint, TMP_Character>();
		public Texture2D atlasTexture { get; set; } = new Texture2D(0, 0);
	}

	public abstract class TMP_Text : Graphic
	{
		[SerializeField] string m_text = "";
		public virtual string text
		{
			get => m_text;
			set { value ??= ""; if (m_text == value) return; m_text = value; Host.RaiseText(this, value); }
		}
	}

	public class TextMeshProUGUI : TMP_Text { }
}
