using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// One layer of a bitmap font: glyph sheets and the glyph of every character on them. Read
	/// from an element holding
	///   &lt;Header size="32" lineHeight="40"/&gt;  the size, in font pixels, the glyphs are drawn at,
	///   &lt;Bitmap file="Fonts/Name_0" width="512" height="256"/&gt;  one per sheet, in order,
	///   &lt;Glyph c="65" x="0" y="0" w="18" h="32" ox="1" oy="0" adv="20" bitmap="0" font="0"/&gt;
	/// for each character c (its code): the rectangle x, y, w, h on the sheet (pixels, top-left
	/// origin), the offset of the quad from the pen and line top, and the pen advance.
	/// &lt;Duplicate c="97" of="65" ox="1" oy="0"/&gt; reuses another glyph's image.
	/// </summary>
	public class FontLayer
	{
		private FontLayerType m_LayerType = FontLayerType.FontLayerType_Fill;
		private string m_Name = string.Empty;
		private float m_Size = 32.0f;
		private float m_LineHeight = 32.0f;
		private float m_NumberFixedWidth = 0.0f;

		private List<Material> m_Bitmaps = new List<Material>();
		private Dictionary<int, FontEntry> m_Entries = new Dictionary<int, FontEntry>();

		public FontLayer()
		{
		}

		public void SetLayerType(FontLayerType type)
		{
			m_LayerType = type;
		}

		public FontLayerType GetLayerType()
		{
			return m_LayerType;
		}

		/// <summary>
		/// Glyph size of the layer in font pixels; a text size is a multiple of it.
		/// </summary>
		public float GetSize()
		{
			return m_Size;
		}

		public float GetLineHeight()
		{
			return m_LineHeight;
		}

		/// <summary>
		/// The widest advance of the digits 0-9, so that numbers can be set in fixed-width cells.
		/// </summary>
		public float GetNumberFixedWidth()
		{
			return m_NumberFixedWidth;
		}

		/// <summary>
		/// The material of glyph sheet i (its texture as mainTexture), or null.
		/// </summary>
		public Material GetFontTexture(int i)
		{
			if (i < 0 || i >= m_Bitmaps.Count)
			{
				return null;
			}
			return m_Bitmaps[i];
		}

		/// <summary>
		/// The glyph for character c in font fontIndex of this layer, or null.
		/// </summary>
		public FontEntry FindEntry(short c, int fontIndex)
		{
			FontEntry entry;
			if (m_Entries.TryGetValue(FontEntry.GetValue(c, fontIndex), out entry))
			{
				return entry;
			}
			return null;
		}

		public void Parse(XmlElement root, string name)
		{
			m_Name = name;

			XmlElement header = Jet.Menus.XMLHelper.FindChildElement(root, "Header");
			if (header != null)
			{
				m_Size = ReadFloat(header, "size", m_Size);
				m_LineHeight = ReadFloat(header, "lineHeight", m_Size);
			}

			List<Vector2> bitmapSizes = new List<Vector2>();
			for (XmlElement e = Jet.Menus.XMLHelper.FindChildElement(root, "Bitmap"); e != null; e = Jet.Menus.XMLHelper.FindNextSiblingElement(e, "Bitmap"))
			{
				string file = e.GetAttribute("file");
				Texture2D texture = PlatformUtils.LoadTexture(EngineConfig.ASSET_MANAGER_ROOT + file, true);
				Material material = new Material(Shader.Find("Custom/SpriteShader"));
				material.SetTexture("_MainTex", texture);
				m_Bitmaps.Add(material);
				bitmapSizes.Add(new Vector2(ReadFloat(e, "width", texture != null ? texture.width : 0), ReadFloat(e, "height", texture != null ? texture.height : 0)));
			}

			for (XmlElement e = Jet.Menus.XMLHelper.FindChildElement(root, "Glyph"); e != null; e = Jet.Menus.XMLHelper.FindNextSiblingElement(e, "Glyph"))
			{
				int c = (int)ReadFloat(e, "c", 0);
				int fontIndex = (int)ReadFloat(e, "font", 0);
				int bitmap = (int)ReadFloat(e, "bitmap", 0);
				int w = (int)ReadFloat(e, "w", 0);
				int h = (int)ReadFloat(e, "h", 0);
				Vector2 bitmapSize = bitmap < bitmapSizes.Count ? bitmapSizes[bitmap] : Vector2.zero;

				FontEntry entry = new FontEntry();
				entry.Prepare(c, fontIndex, bitmap);
				entry.Set(w, h, (int)ReadFloat(e, "ox", 0), (int)ReadFloat(e, "oy", 0),
					(int)ReadFloat(e, "x", 0), (int)ReadFloat(e, "y", 0), w, h,
					(int)ReadFloat(e, "adv", w), (int)m_LineHeight, (int)bitmapSize.x, (int)bitmapSize.y);
				m_Entries[entry.GetValue()] = entry;

				if (c >= '0' && c <= '9')
				{
					m_NumberFixedWidth = Mathf.Max(m_NumberFixedWidth, entry.GetSizeX());
				}
			}

			for (XmlElement e = Jet.Menus.XMLHelper.FindChildElement(root, "Duplicate"); e != null; e = Jet.Menus.XMLHelper.FindNextSiblingElement(e, "Duplicate"))
			{
				int fontIndex = (int)ReadFloat(e, "font", 0);
				FontEntry source = FindEntry((short)ReadFloat(e, "of", 0), fontIndex);
				if (source == null)
				{
					continue;
				}

				FontEntry entry = new FontEntry();
				entry.SetDuplicate(source, (int)ReadFloat(e, "c", 0), (int)ReadFloat(e, "ox", source.GetOffsetX()), (int)ReadFloat(e, "oy", source.GetOffsetY()));
				m_Entries[entry.GetValue()] = entry;
			}
		}

		private static float ReadFloat(XmlElement e, string attribute, float defaultValue)
		{
			float value;
			if (e.HasAttribute(attribute) && float.TryParse(e.GetAttribute(attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}
	}
}
