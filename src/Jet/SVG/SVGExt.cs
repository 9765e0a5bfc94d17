/*
 * Loads layered bitmap-font descriptions from XML text assets and caches them by name. FontManager
 * records the most recently constructed instance in a static field for Instance(). Its LoadFont
 * builds a FontResource on the first request for a name. FontResource.Load fetches the asset, and
 * Parse reads optional spacing values, then one FontLayer per referenced layer file, then the root
 * document itself as a layer when it has a Header. FontEntry holds one glyph's pixel metrics and
 * normalized texture coordinates, and UTF8 reads one character at a time from a string.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jet.SVG
{
	public class FontManager
	{
		/// <summary>
		/// Set by the constructor, so Instance() returns null until a FontManager has been created,
		/// and then the last one built.
		/// </summary>
		private static FontManager m_this;
		private Dictionary<string,FontResource> m_Fonts = new Dictionary<string, FontResource> ();
		
		public FontManager ()
		{
			m_this = this;
		}
		
		public static FontManager Instance()
		{
			return m_this;
		}
		
		public FontResource LoadFont(string str)
		{
			// A failed load is not cached, so the next call with the same name tries the asset
			// again. The key "Arial" is looked up as "Fonts/Arial".
			if ( !m_Fonts.ContainsKey (str) ) {
				FontResource fontResource = new FontResource ();

				string name = "Fonts/" + str;
				if ( fontResource.Load (name) )
					m_Fonts.Add (str, fontResource);
			}

			if ( m_Fonts.ContainsKey (str) ) 
				return m_Fonts[str];
					
			// When the requested font is unavailable, any font already loaded is used instead,
			// namely the first one the dictionary enumerates. Null comes back only when nothing is
			// cached.
			if ( m_Fonts.Count > 0 )
				return m_Fonts.First ().Value;
					
			return null;
		}

		/// <summary>
		/// Never loads anything; with an empty cache, First() throws InvalidOperationException
		/// instead of returning null.
		/// </summary>
		public FontResource GetFont(string str)
		{
			if ( m_Fonts.ContainsKey ( str ) )
				return m_Fonts[str];

			return ( m_Fonts.First ().Value );
		}
	};
	
	public class FontResource
	{
		private string m_Name;
		public static bool FORCE_ALPHA_FONT_RENDERING = true;

		~FontResource()
		{
			Clear ();
		}
		

		
		public int NumLayers()
		{
			return ( m_Layers.Count );
		}
		
		public FontLayer GetLayer ( int i = 0 )
		{
			// The assertion checks only the upper bound; a negative index reaches the list
			// indexer, which throws.
			Debug.Assert ( ( i < m_Layers.Count ), "FontResource: Trying to Get invalid layer" );
			return ( m_Layers[i] );
		}
		
		public float GetFontScaling()
		{
			return ( m_FontScaling );
		}
		
		public float GetFontSpacing()
		{
			return ( m_FontSpacing );
		}
		
		public float GetLineSpacing()
		{
			return ( m_LineSpacing );
		}
		
		/// <summary>
		/// These defaults stay in effect when the XML has no Properties element.
		/// </summary>
		private float m_FontScaling = 1.0f;
		private float m_FontSpacing = 0.95f;
		private float m_LineSpacing = 1.3f;
		private List<FontLayer> m_Layers = new List<FontLayer> ();

		public bool Load (string szFileName)
		{
			// Everything from the last ".xml" onward is dropped, so "Arial.xml" and "Arial" name
			// the same asset under ASSET_MANAGER_ROOT.
			int idx = szFileName.LastIndexOf (".xml");
			string path;
			if ( idx >= 0 )
				path = szFileName.Substring(0, idx);
			else
				path = szFileName;

			string path1 = path;

			UnityEngine.TextAsset res = (UnityEngine.TextAsset)PlatformUtils.LoadResource ( EngineConfig.ASSET_MANAGER_ROOT + path1, typeof(UnityEngine.TextAsset)  );
            
			// A missing asset returns false and leaves the name and layers untouched.
			if ( res == null ) 
				return ( false );

            // Stored before Parse because a Header layer is parsed under this name.
            m_Name = path1;

			XmlDocument xml = new XmlDocument ();
			// With no resolver, the XML parser fetches no external DTDs or entities.
			xml.XmlResolver = null;
			xml.Load(new StringReader (res.ToString ()));
			XmlElement RootElement = xml.DocumentElement;
			
			Parse ( RootElement );
			
			
			return ( true );
		}
		
		private void UnLoad()
		{
			Clear ();
		}
		
		private void Clear()
		{	
			m_Layers.Clear ();
		}
		
		private bool Parse ( XmlElement RootElement )
		{
			XmlElement prop = Jet.Menus.XMLHelper.FindChildElement ( RootElement, "Properties" );
			if ( prop != null ) {
				// float.Parse uses the invariant culture and throws on a missing attribute, so a
				// Properties element needs all three values.
				m_FontScaling = float.Parse ( prop.GetAttribute ( "fontScaling" ), CultureInfo.InvariantCulture );
				m_FontSpacing = float.Parse ( prop.GetAttribute ( "fontSpacing" ), CultureInfo.InvariantCulture );
				m_LineSpacing = float.Parse ( prop.GetAttribute ( "lineSpacing" ), CultureInfo.InvariantCulture );
			}
			
			// Layers are appended in document order, so these file-based layers always precede the
			// root's own Header layer in m_Layers.
			XmlElement e = Jet.Menus.XMLHelper.FindChildElement ( RootElement, "FontLayer" );
			while ( e != null ) {
				string file = e.GetAttribute ( "file" );
				if ( file != null ) {
					
					int idx = file.LastIndexOf (".xml");
					string path;
					if ( idx >= 0 )
						path = file.Substring(0, idx);
					else
						path = file;

					string name = "Fonts/" + path;

					UnityEngine.TextAsset res = (UnityEngine.TextAsset)PlatformUtils.LoadResource ( EngineConfig.ASSET_MANAGER_ROOT + name, typeof(UnityEngine.TextAsset)  );

                    // A layer whose file cannot be loaded is skipped without error, so NumLayers
                    // can be lower than the number of FontLayer elements.
                    XmlElement fontElement = null;
                    if ( res != null ) {
                        XmlDocument xml = new XmlDocument();
                        xml.XmlResolver = null;
                        xml.Load(new StringReader(res.ToString()));
                        fontElement = xml.DocumentElement;
                    }
					
					if ( fontElement != null ) {
						FontLayer fontLayer = new FontLayer (  );
						// The match ignores case; any other value, including an absent attribute,
						// yields a Fill layer.
						string layerType = e.GetAttribute ( "type" ).ToLower ( );

						if ( layerType.CompareTo ( "shadow" ) == 0 )
							fontLayer.SetLayerType ( FontLayerType.FontLayerType_Shadow );
						else if ( layerType.CompareTo ( "stroke" ) == 0 )
							fontLayer.SetLayerType ( FontLayerType.FontLayerType_Stroke );
						else
							fontLayer.SetLayerType ( FontLayerType.FontLayerType_Fill );

						fontLayer.Parse ( fontElement, name );
						m_Layers.Add ( fontLayer ); 
					}
				}
				e = Jet.Menus.XMLHelper.FindNextSiblingElement ( e, "FontLayer" );
			}

			XmlElement headerElement = Jet.Menus.XMLHelper.FindChildElement ( RootElement, "Header" );
			// The root file carries glyph data itself here, so it is parsed as an extra layer with
			// the default layer type.
			if ( headerElement != null ) {
				FontLayer fontLayer = new FontLayer ( );
				fontLayer.Parse ( RootElement, m_Name );
				m_Layers.Add ( fontLayer ); 
			}

			return ( true );
		}
	}
	
	public class FontEntry
	{
		public FontEntry()
		{
		}
		
		public void Prepare ( int c, int fontIndex, int bitmapIndex )
		{
			m_Char = c;
			m_FontIndex = ( short )fontIndex;
			m_BitmapIndex = ( short ) bitmapIndex;
		}
		
		
		/// <summary>
		/// Converts the glyph's pixel rectangle in its bitmap to normalized UVs, adding half a
		/// texel to the extent. For bx=64, bw=32 and bitmapWidth=256, U=0.25 and DU=32.5/256≈0.127.
		/// A zero or negative bitmap size leaves that axis at its previous value.
		/// </summary>
		public void Set ( int w, int h, int ox, int oy, int bx, int by, int bw, int bh, int sx, int sy, int bitmapWidth, int bitmapHeight )
		{
			m_Width = ( short ) w;
			m_Height = ( short ) h;
			m_OffsetX = ( short ) ox;
			m_OffsetY = ( short ) oy;
			m_SizeX = ( short ) sx;
			m_SizeY = ( short ) sy;
			
			if ( bitmapWidth > 0 ) {
				m_U = (float)bx / (float)(bitmapWidth);
				m_DU = (float)(bw + 0.5f )/ (float)(bitmapWidth);
			}
			if ( bitmapHeight > 0 ) {
				m_V = (float)by / (float)(bitmapHeight);
				m_DV = (float)(bh + 0.5f) / (float)(bitmapHeight);
			}
		}
		
				
		/// <summary>
		/// Copies size and texture region from another glyph but keeps its own code and offsets, so
		/// two characters draw the same bitmap image at different positions.
		/// </summary>
		public void SetDuplicate ( FontEntry fe, int c, int ox, int oy )
		{
			m_Width = fe.m_Width;
			m_Height = fe.m_Height;
			m_SizeX = fe.m_SizeX;
			m_SizeY = fe.m_SizeY;
			m_FontIndex = fe.m_FontIndex;
			m_BitmapIndex = fe.m_BitmapIndex;
			m_U = fe.m_U;
			m_V = fe.m_V;
			m_DU = fe.m_DU;
			m_DV = fe.m_DV;
			m_Char = c;
			m_OffsetX = (short) ox;
			m_OffsetY = (short) oy;
		}
		
		public short GetChar()
		{
			// Codes above 32767 become negative through the short cast, and GetValue then shifts
			// the negative value.
			return ( (short) m_Char );
		}
		
		
		public int GetFontIndex()
		{
			return ( m_FontIndex );
		}
		
		public int GetWidth()
		{
			return ( m_Width );
		}
		
		public int GetHeight()
		{
			return ( m_Height );
		}
		
		public int GetOffsetX()
		{
			return ( m_OffsetX );
		}
		
		public int GetOffsetY()
		{
			return ( m_OffsetY );
		}
		
		public int GetSizeX()
		{
			return ( m_SizeX );
		}
		
		public int GetSizeY()
		{
			return ( m_SizeY );
		}
		
		public int GetBitmapIndex()
		{
			return ( m_BitmapIndex );
		}
		
		public float GetU()
		{
			return ( m_U );
		}
		
		public float GetV()
		{
			return ( m_V );
		}
		
		public float GetDU()
		{
			return ( m_DU );
		}
		
		public float GetDV()
		{
			return ( m_DV );
		}
		
		public static int GetValue(int c, int fontIndex )
		{
			// Packs the character into the upper 16 bits and (fontIndex+1)&0xF into the lowest
			// four. For c=65 and fontIndex=0 this gives 65<<16 + 1 = 4259841. Font indices that
			// differ by 16 produce the same low bits.
			return ( (c<<16) + ((fontIndex + 1) & 0xF) );
		}
		
		public int GetValue()
		{
			return GetValue ( GetChar(), GetFontIndex () );
		}
		
		private int m_Char;
		private short m_Width;
		private short m_Height;
		private short m_OffsetX;
		private short m_OffsetY;
		private short m_SizeX;
		private short m_SizeY;
		private short m_FontIndex;
		private short m_BitmapIndex;
		
		/// <summary>
		/// -1 stays in place until Set computes a coordinate for the axis.
		/// </summary>
		private float m_U = -1.0f;
		private float m_V = -1.0f;
		private float m_DU = -1.0f;
		private float m_DV = -1.0f;
		
		
	}
	
	public class UTF8 
	{
		/// <summary>
		/// Takes the first character of the buffer as the unicode value and returns the number
		/// of characters consumed
		/// </summary>
		/// <returns>
		/// The number of characters consumed in the buffer.
		/// </returns>
		public static int UTF8toUnicode(out int unicode, string utf8 )
		{
			//HACK force ASCII
			unicode = utf8[0];
			// Always consumes exactly one UTF-16 code unit, so a surrogate pair comes out as two
			// separate values. An empty string throws IndexOutOfRangeException.
			return ( 1 );
		}       
	}

};
