using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// A line or block of text drawn with a bitmap font. The text is either given as it is
	/// (SetText, SetNumber) or as a phrase tag looked up in the text's dictionary (SetTextTag);
	/// GetText returns what was given, the tag for a tagged text.
	///
	/// Layout is in the entity's local units, y growing down the page: lines advance down, and
	/// each line is aligned on its own. Without a box the block is aligned about the entity's
	/// origin; with a box (origin and size, relative to the entity) it is aligned inside it.
	/// </summary>
	public class SVGText : SVGEntity
	{
		private struct Glyph
		{
			public short m_Char;
			public float m_X;
			public float m_Y;
		}

		private const string DEFAULT_FONT = "YZBody";
		private const string DEFAULT_DICTIONARY = "Localization.xml";

		private string m_Text = string.Empty;
		private bool m_IsTag = false;
		private DictionaryResource m_Dictionary = null;

		private string m_FontName = string.Empty;
		private FontResource m_Font = null;
		private float m_FontSize = 32.0f;

		private SVGTextBoxType m_TextBoxType = SVGTextBoxType.SVGTextBox_None;
		private Vector2 m_TextBoxOrigin = Vector2.zero;
		private Vector2 m_TextBoxSize = Vector2.zero;
		private SVGTextAlignmentHorz m_AlignHorz = SVGTextAlignmentHorz.SVGTextAlignmentHorz_Left;
		private SVGTextAlignmentVert m_AlignVert = SVGTextAlignmentVert.SVGTextAlignmentVert_Top;

		private Color m_FillColour = Color.white;
		private Color m_StrokeColour = Color.black;

		private bool m_AutoFontSize = false;
		private Vector2 m_AutoFontBox = Vector2.zero;
		private float m_AutoFontMin = 1.0f;
		private float m_AutoFontMax = 32.0f;

		// Layout, rebuilt when dirty.
		private bool m_LayoutDirty = true;
		private float m_RenderFontSize = 32.0f;
		private List<Glyph> m_Glyphs = new List<Glyph>();
		private Vector2 m_TextMin = Vector2.zero;
		private Vector2 m_TextMax = Vector2.zero;

		private List<SDSSpriteRenderer.Sprite> m_Sprites = new List<SDSSpriteRenderer.Sprite>();
		private static Vector3[] m_TmpCoords = new Vector3[4];
		private static Vector2[] m_TmpUV = new Vector2[2];

		public SVGText()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Text);
		}

		/// <summary>
		/// A copy of the template's transform, colour, anchor, text and style, without children.
		/// </summary>
		public SVGText(SVGText source, int flags) : base(source)
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Text);
			qs = source.qs;
			m_Size = source.m_Size;

			m_Text = source.m_Text;
			m_IsTag = source.m_IsTag;
			m_Dictionary = source.m_Dictionary;
			m_FontName = source.m_FontName;
			m_Font = source.m_Font;
			m_FontSize = source.m_FontSize;
			m_TextBoxType = source.m_TextBoxType;
			m_TextBoxOrigin = source.m_TextBoxOrigin;
			m_TextBoxSize = source.m_TextBoxSize;
			m_AlignHorz = source.m_AlignHorz;
			m_AlignVert = source.m_AlignVert;
			m_FillColour = source.m_FillColour;
			m_StrokeColour = source.m_StrokeColour;
			m_AutoFontSize = source.m_AutoFontSize;
			m_AutoFontBox = source.m_AutoFontBox;
			m_AutoFontMin = source.m_AutoFontMin;
			m_AutoFontMax = source.m_AutoFontMax;
		}

		// ---------------------------------------------------------------------------------------
		// content

		public void SetText(string text)
		{
			m_Text = text ?? string.Empty;
			m_IsTag = false;
			Touch();
		}

		/// <summary>
		/// Shows the dictionary's phrase for the tag, or the tag itself when there is none.
		/// </summary>
		public void SetTextTag(string tag)
		{
			m_Text = tag ?? string.Empty;
			m_IsTag = true;
			Touch();
		}

		public string GetText()
		{
			return m_Text;
		}

		public void SetDictionary(string name)
		{
			DictionaryManager manager = DictionaryManager.Instance();
			m_Dictionary = manager != null ? manager.LoadDictionary(name) : null;
			Touch();
		}

		public void SetNumber(float number, SVGTextNumberFormat format)
		{
			SetText(FormatNumber(number, format));
		}

		/// <summary>
		/// Writes number in the given format; see SVGTextNumberFormat.
		/// </summary>
		private static string FormatNumber(float number, SVGTextNumberFormat format)
		{
			if (format == SVGTextNumberFormat.SVGTextNumberFormat_General)
			{
				return number.ToString(CultureInfo.InvariantCulture);
			}

			int total = Mathf.Max(0, Mathf.CeilToInt(number));
			int seconds = total % 60;
			int minutes = (total / 60) % 60;
			int hours = total / 3600;

			switch (format)
			{
			case SVGTextNumberFormat.SVGTextNumberFormat_hHH_mMM_sSS:
				return string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds);

			case SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS:
				if (hours > 0)
				{
					return string.Format("{0}h {1}m {2}s", hours, minutes, seconds);
				}
				if (minutes > 0)
				{
					return string.Format("{0}m {1}s", minutes, seconds);
				}
				return string.Format("{0}s", seconds);

			default:
				{
					int[] values = { total / 86400, hours % 24, minutes, seconds };
					string[] units = { "d", "h", "m", "s" };
					int first = 0;
					while (first < values.Length - 1 && values[first] == 0)
					{
						first++;
					}
					StringBuilder result = new StringBuilder();
					result.Append(values[first]).Append(units[first]);
					if (first + 1 < values.Length && values[first + 1] != 0)
					{
						result.Append(' ').Append(values[first + 1]).Append(units[first + 1]);
					}
					return result.ToString();
				}
			}
		}

		// ---------------------------------------------------------------------------------------
		// style

		/// <summary>
		/// Loads the font through the FontManager; a font that cannot be had falls back to the
		/// first loaded font, then to the default font.
		/// </summary>
		public void SetFont(string name)
		{
			m_FontName = name;
			m_Font = null;
			FontManager manager = FontManager.Instance();
			if (manager != null)
			{
				m_Font = manager.LoadFont(name);
				if (m_Font == null)
				{
					m_Font = manager.LoadFont(DEFAULT_FONT);
				}
			}
			Touch();
		}

		public void SetFontSize(float size)
		{
			m_FontSize = size;
			Touch();
		}

		/// <summary>
		/// From now on the font size is the largest between minSize and maxSize (the current font
		/// size when maxSize is not given) at which the text fits in a box of the given size.
		/// </summary>
		public void SetAutoFontSize(Vector2 size, float minSize = 1.0f, float maxSize = -1.0f)
		{
			m_AutoFontSize = true;
			m_AutoFontBox = size;
			m_AutoFontMin = minSize;
			m_AutoFontMax = maxSize > 0.0f ? maxSize : m_FontSize;
			Touch();
		}

		public void SetTextBoxType(SVGTextBoxType type)
		{
			m_TextBoxType = type;
			Touch();
		}

		public void SetTextBoxOrigin(Vector2 origin)
		{
			m_TextBoxOrigin = origin;
			Touch();
		}

		public void SetTextBoxSize(Vector2 size)
		{
			m_TextBoxSize = size;
			Touch();
		}

		public void SetAlignment(SVGTextAlignmentHorz align)
		{
			m_AlignHorz = align;
			Touch();
		}

		public void SetAlignment(SVGTextAlignmentVert align)
		{
			m_AlignVert = align;
			Touch();
		}

		public void SetFillColour(Color colour)
		{
			m_FillColour = colour;
		}

		public void SetStrokeColour(Color colour)
		{
			m_StrokeColour = colour;
		}

		/// <summary>
		/// Marks the layout for rebuilding before the text is next measured or drawn.
		/// </summary>
		public void Touch()
		{
			m_LayoutDirty = true;
			TouchBounds();
		}

		/// <summary>
		/// Rebuilds the layout now if anything changed.
		/// </summary>
		public void Update()
		{
			// A text made before the fonts were available picks its font up once they are.
			if (m_Font == null && FontManager.Instance() != null)
			{
				m_LayoutDirty = true;
			}

			if (m_LayoutDirty)
			{
				Layout();
			}
		}

		// ---------------------------------------------------------------------------------------
		// layout

		private string GetDisplayText()
		{
			if (m_IsTag && m_Dictionary == null && DictionaryManager.Instance() != null)
			{
				m_Dictionary = DictionaryManager.Instance().LoadDictionary(DEFAULT_DICTIONARY);
			}

			if (m_IsTag && m_Dictionary != null)
			{
				string phrase = m_Dictionary.GetPhrase(m_Text);
				if (phrase != null)
				{
					return phrase;
				}
			}
			return m_Text;
		}

		private FontLayer GetMetricsLayer()
		{
			if (m_Font == null || m_Font.NumLayers() == 0)
			{
				return null;
			}
			// The last layer is the fill, which the others are drawn around.
			return m_Font.GetLayer(m_Font.NumLayers() - 1);
		}

		private float GetAdvance(FontLayer layer, char c, float fontSize)
		{
			if (layer == null)
			{
				return c == ' ' ? fontSize * 0.3f : fontSize * 0.55f;
			}
			FontEntry entry = layer.FindEntry((short)c, 0);
			if (entry == null)
			{
				entry = layer.FindEntry((short)'?', 0);
			}
			float scale = fontSize / layer.GetSize() * m_Font.GetFontScaling();
			return entry == null ? 0.0f : entry.GetSizeX() * scale * m_Font.GetFontSpacing();
		}

		private float GetLineHeight(float fontSize)
		{
			return fontSize * (m_Font != null ? m_Font.GetLineSpacing() : 1.2f);
		}

		private float MeasureWidth(FontLayer layer, string text, float fontSize)
		{
			float width = 0.0f;
			for (int i = 0; i < text.Length; i++)
			{
				width += GetAdvance(layer, text[i], fontSize);
			}
			return width;
		}

		/// <summary>
		/// Splits the text at line breaks and, when wrapWidth is above zero, between words so that
		/// no line is wider than it (a single word wider than that keeps its own line).
		/// </summary>
		private List<string> BreakLines(FontLayer layer, string text, float fontSize, float wrapWidth)
		{
			List<string> lines = new List<string>();
			string[] paragraphs = text.Replace("\r", string.Empty).Split('\n');
			for (int p = 0; p < paragraphs.Length; p++)
			{
				string paragraph = paragraphs[p];
				if (wrapWidth <= 0.0f)
				{
					lines.Add(paragraph);
					continue;
				}

				string[] words = paragraph.Split(' ');
				string line = string.Empty;
				for (int w = 0; w < words.Length; w++)
				{
					string candidate = line.Length == 0 ? words[w] : line + " " + words[w];
					if (line.Length > 0 && MeasureWidth(layer, candidate, fontSize) > wrapWidth)
					{
						lines.Add(line);
						line = words[w];
					}
					else
					{
						line = candidate;
					}
				}
				lines.Add(line);
			}
			return lines;
		}

		private Vector2 MeasureBlock(FontLayer layer, List<string> lines, float fontSize)
		{
			float width = 0.0f;
			for (int i = 0; i < lines.Count; i++)
			{
				width = Mathf.Max(width, MeasureWidth(layer, lines[i], fontSize));
			}
			return new Vector2(width, lines.Count * GetLineHeight(fontSize));
		}

		private bool HasBox()
		{
			return m_TextBoxType != SVGTextBoxType.SVGTextBox_None && m_TextBoxSize.x > 0.0f && m_TextBoxSize.y > 0.0f;
		}

		private void Layout()
		{
			m_LayoutDirty = false;
			m_Glyphs.Clear();

			if (m_Font == null && FontManager.Instance() != null)
			{
				SetFont(m_FontName.Length > 0 ? m_FontName : DEFAULT_FONT);
				m_LayoutDirty = false;
			}

			FontLayer layer = GetMetricsLayer();
			string text = GetDisplayText();
			bool hasBox = HasBox();
			float wrapWidth = hasBox && m_TextBoxType == SVGTextBoxType.SVGTextBox_Wrap ? m_TextBoxSize.x : 0.0f;

			float fontSize = m_FontSize;
			List<string> lines;
			Vector2 block;

			if (m_AutoFontSize && m_AutoFontBox.x > 0.0f && m_AutoFontBox.y > 0.0f)
			{
				// The measure is linear in the font size for unwrapped text; wrapped text may need a
				// few smaller steps. It wraps as the text box does below, within the fitting box.
				fontSize = m_AutoFontMax;
				float autoWrap = wrapWidth > 0.0f ? Mathf.Min(m_AutoFontBox.x, wrapWidth) : 0.0f;
				lines = BreakLines(layer, text, fontSize, autoWrap);
				block = MeasureBlock(layer, lines, fontSize);
				if (block.x > m_AutoFontBox.x || block.y > m_AutoFontBox.y)
				{
					float scale = Mathf.Min(block.x > 0.0f ? m_AutoFontBox.x / block.x : 1.0f, block.y > 0.0f ? m_AutoFontBox.y / block.y : 1.0f);
					fontSize = Mathf.Clamp(fontSize * scale, m_AutoFontMin, m_AutoFontMax);
					for (int step = 0; step < 20; step++)
					{
						lines = BreakLines(layer, text, fontSize, autoWrap);
						block = MeasureBlock(layer, lines, fontSize);
						// A hair of slack, so rounding in the exact fit above does not cost a step.
						if ((block.x <= m_AutoFontBox.x * 1.001f && block.y <= m_AutoFontBox.y * 1.001f) || fontSize <= m_AutoFontMin)
						{
							break;
						}
						fontSize = Mathf.Max(m_AutoFontMin, fontSize * 0.9f);
					}
				}
			}

			lines = BreakLines(layer, text, fontSize, wrapWidth);
			block = MeasureBlock(layer, lines, fontSize);

			if (hasBox && m_TextBoxType == SVGTextBoxType.SVGTextBox_Fit && (block.x > m_TextBoxSize.x || block.y > m_TextBoxSize.y))
			{
				float scale = Mathf.Min(block.x > 0.0f ? m_TextBoxSize.x / block.x : 1.0f, block.y > 0.0f ? m_TextBoxSize.y / block.y : 1.0f);
				fontSize *= scale;
				lines = BreakLines(layer, text, fontSize, wrapWidth);
				block = MeasureBlock(layer, lines, fontSize);
			}

			m_RenderFontSize = fontSize;

			// The block's top, and the left/right/centre line of its lines.
			float lineHeight = GetLineHeight(fontSize);
			float top;
			float alignX;
			if (hasBox)
			{
				float free = m_TextBoxSize.y - block.y;
				top = m_TextBoxOrigin.y + (m_AlignVert == SVGTextAlignmentVert.SVGTextAlignmentVert_Top ? 0.0f : m_AlignVert == SVGTextAlignmentVert.SVGTextAlignmentVert_Middle ? free * 0.5f : free);
				alignX = m_TextBoxOrigin.x + (m_AlignHorz == SVGTextAlignmentHorz.SVGTextAlignmentHorz_Left ? 0.0f : m_AlignHorz == SVGTextAlignmentHorz.SVGTextAlignmentHorz_Centre ? m_TextBoxSize.x * 0.5f : m_TextBoxSize.x);
			}
			else
			{
				top = m_AlignVert == SVGTextAlignmentVert.SVGTextAlignmentVert_Top ? 0.0f : m_AlignVert == SVGTextAlignmentVert.SVGTextAlignmentVert_Middle ? -block.y * 0.5f : -block.y;
				alignX = 0.0f;
			}

			m_TextMin.Set(float.MaxValue, top);
			m_TextMax.Set(float.MinValue, top + block.y);

			for (int l = 0; l < lines.Count; l++)
			{
				string line = lines[l];
				float width = MeasureWidth(layer, line, fontSize);
				float x = m_AlignHorz == SVGTextAlignmentHorz.SVGTextAlignmentHorz_Left ? alignX : m_AlignHorz == SVGTextAlignmentHorz.SVGTextAlignmentHorz_Centre ? alignX - width * 0.5f : alignX - width;
				float y = top + l * lineHeight;

				m_TextMin.x = Mathf.Min(m_TextMin.x, x);
				m_TextMax.x = Mathf.Max(m_TextMax.x, x + width);

				for (int i = 0; i < line.Length; i++)
				{
					Glyph glyph;
					glyph.m_Char = (short)line[i];
					glyph.m_X = x;
					glyph.m_Y = y;
					m_Glyphs.Add(glyph);
					x += GetAdvance(layer, line[i], fontSize);
				}
			}

			if (lines.Count == 0 || m_TextMin.x > m_TextMax.x)
			{
				m_TextMin.x = alignX;
				m_TextMax.x = alignX;
			}
		}

		// ---------------------------------------------------------------------------------------
		// bounds

		/// <summary>
		/// The laid-out text's rectangle, then the children.
		/// </summary>
		public override void RecurseCalculateBounds(ref Vector2 tl, ref Vector2 br)
		{
			Update();

			SetWorldQuad(m_TmpCoords, GetWorldMatrix(), m_TextMin.x, m_TextMin.y, m_TextMax.x, m_TextMax.y);
			for (int i = 0; i < 4; i++)
			{
				tl.x = Mathf.Min(tl.x, m_TmpCoords[i].x);
				tl.y = Mathf.Min(tl.y, m_TmpCoords[i].y);
				br.x = Mathf.Max(br.x, m_TmpCoords[i].x);
				br.y = Mathf.Max(br.y, m_TmpCoords[i].y);
			}

			for (SVGEntity child = FirstChild(); child != null; child = child.NextSibling())
			{
				child.RecurseCalculateBounds(ref tl, ref br);
			}
		}

		// ---------------------------------------------------------------------------------------
		// drawing

		public override void Render()
		{
			base.Render();
			if (m_ClipBox && m_ClipBoxSuppressesRender)
			{
				return;
			}

			float alpha = GetRenderColour().a * m_FillColour.a;
			if (alpha <= 0.01f)
			{
				return;
			}

			Update();
			if (m_Font == null || m_Glyphs.Count == 0)
			{
				return;
			}

			Matrix4x4 world = GetWorldMatrix();
			SDSSpriteRenderer renderer = MenuRoot.Instance().GetSpriteRenderer();

			int spriteIndex = 0;
			for (int l = 0; l < m_Font.NumLayers(); l++)
			{
				FontLayer layer = m_Font.GetLayer(l);
				float scale = m_RenderFontSize / layer.GetSize() * m_Font.GetFontScaling();

				Color colour = m_FillColour;
				Vector2 offset = Vector2.zero;
				if (layer.GetLayerType() == FontLayerType.FontLayerType_Stroke)
				{
					colour = m_StrokeColour;
				}
				else if (layer.GetLayerType() == FontLayerType.FontLayerType_Shadow)
				{
					colour = new Color(0, 0, 0, 0.5f);
					offset.Set(m_RenderFontSize * 0.05f, m_RenderFontSize * 0.05f);
				}
				colour.a = colour.a * GetRenderColour().a;

				for (int g = 0; g < m_Glyphs.Count; g++)
				{
					Glyph glyph = m_Glyphs[g];
					FontEntry entry = layer.FindEntry(glyph.m_Char, 0);
					if (entry == null || entry.GetWidth() <= 0 || entry.GetHeight() <= 0)
					{
						continue;
					}

					float x0 = glyph.m_X + entry.GetOffsetX() * scale + offset.x;
					float y0 = glyph.m_Y + entry.GetOffsetY() * scale + offset.y;
					float x1 = x0 + entry.GetWidth() * scale;
					float y1 = y0 + entry.GetHeight() * scale;
					SetWorldQuad(m_TmpCoords, world, x0, y0, x1, y1);

					// Sheet v runs down from the top; texture v runs up.
					m_TmpUV[0].Set(entry.GetU(), 1.0f - entry.GetV());
					m_TmpUV[1].Set(entry.GetU() + entry.GetDU(), 1.0f - (entry.GetV() + entry.GetDV()));

					if (spriteIndex == m_Sprites.Count)
					{
						m_Sprites.Add(new SDSSpriteRenderer.Sprite());
					}
					SDSSpriteRenderer.Sprite sprite = m_Sprites[spriteIndex++];
					sprite.SetMaterial(layer.GetFontTexture(entry.GetBitmapIndex()));
					sprite.SetVerts(m_TmpCoords);
					sprite.SetTextureUV(m_TmpUV);
					sprite.SetColor(colour);
					renderer.SubmitSprite(sprite);
					SVGMetrics.QuadsRendered += 1;
				}
			}
		}
	}
}
