using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

using Jet;

using Debug = Jet.Debug;

/// <summary>
/// Loads texture pages: atlas textures with a list of named rectangles on them. A page named
/// "P" is the file AssetManager/TexturePages/P.xml:
///   &lt;TexturePage texture="TexturePages/P"&gt;&lt;Image name="Fill_32" x="0" y="0" w="32" h="32"/&gt;...&lt;/TexturePage&gt;
/// with the rectangles in pixels of the texture (top-left origin). Without the XML the page is
/// the texture TexturePages/P alone, with no named images. A name found on no page is looked up
/// as a standalone image, AssetManager/SVG/PNG/&lt;name&gt;, which becomes its own one-image page
/// covering the whole 0..1 UV range.
/// </summary>
public class TexturePageLoader : MonoBehaviour
{
	public class TexturePage
	{
		public string m_Name;
		public Material m_Material;
		public Texture m_Texture;
		public bool m_IsUnloaded;
	}

	public class TextureMapping
	{
		public string m_Name;
		public TexturePage m_TexturePageRef;
		/// <summary>
		/// Origin (x, y) and extent (z, w) of the image on its page, in UV units.
		/// </summary>
		public Vector4 m_UVRange;
		/// <summary>
		/// Size of the image in pixels.
		/// </summary>
		public Vector2 m_ImageSourceSize;
	}

	private const string PAGE_FOLDER = "TexturePages/";
	private const string STANDALONE_FOLDER = "SVG/PNG/";
	private const string SPRITE_SHADER = "Custom/SpriteShader";

	/// <summary>
	/// Names of the pages to load, in order; the first one is the page GetFirstTexturePage gives.
	/// </summary>
	public string[] m_TexturePageNames = new string[] { "TexturePage0" };

	private List<TexturePage> m_Pages = new List<TexturePage>();
	private Dictionary<string, TextureMapping> m_Mappings = new Dictionary<string, TextureMapping>();

	/// <summary>
	/// Loads every listed page that is not loaded yet. A page whose texture cannot be had is
	/// skipped, and tried again on the next call.
	/// </summary>
	public void LoadTexturePages()
	{
		for (int i = 0; i < m_TexturePageNames.Length; i++)
		{
			string name = m_TexturePageNames[i];
			if (FindPage(name) == null)
			{
				LoadTexturePage(name);
			}
		}
	}

	public bool AreAnyTexturePagesLoaded()
	{
		return m_Pages.Count > 0;
	}

	public TexturePage GetFirstTexturePage()
	{
		return m_Pages.Count > 0 ? m_Pages[0] : null;
	}

	/// <summary>
	/// The mapping for an image name (no folder, no extension), or null when neither a page nor
	/// a standalone image has it.
	/// </summary>
	public TextureMapping GetTextureMapping(string name)
	{
		TextureMapping mapping;
		if (m_Mappings.TryGetValue(name, out mapping))
		{
			return mapping;
		}

		Texture2D texture = PlatformUtils.LoadTexture(EngineConfig.ASSET_MANAGER_ROOT + STANDALONE_FOLDER + name, true);
		if (texture == null)
		{
			return null;
		}

		TexturePage page = CreatePage(name, texture);
		mapping = new TextureMapping();
		mapping.m_Name = name;
		mapping.m_TexturePageRef = page;
		mapping.m_UVRange = new Vector4(0, 0, 1, 1);
		mapping.m_ImageSourceSize = new Vector2(texture.width, texture.height);
		m_Mappings[name] = mapping;

		return mapping;
	}

	private TexturePage FindPage(string name)
	{
		for (int i = 0; i < m_Pages.Count; i++)
		{
			if (m_Pages[i].m_Name == name)
			{
				return m_Pages[i];
			}
		}
		return null;
	}

	private void LoadTexturePage(string name)
	{
		XmlElement root = null;
		TextAsset xmlFile = PlatformUtils.LoadResource(EngineConfig.ASSET_MANAGER_ROOT + PAGE_FOLDER + name, typeof(TextAsset)) as TextAsset;
		if (xmlFile != null)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(new StringReader(xmlFile.text));
			root = document.DocumentElement;
		}

		string texturePath = PAGE_FOLDER + name;
		if (root != null && root.HasAttribute("texture"))
		{
			texturePath = root.GetAttribute("texture");
		}

		Texture2D texture = PlatformUtils.LoadTexture(EngineConfig.ASSET_MANAGER_ROOT + texturePath, true);
		if (texture == null)
		{
			Debug.LogWarning("TexturePageLoader: no texture for page " + name);
			return;
		}

		TexturePage page = CreatePage(name, texture);
		m_Pages.Add(page);

		if (root == null)
		{
			return;
		}

		float width = texture.width;
		float height = texture.height;
		foreach (XmlElement image in root.GetElementsByTagName("Image"))
		{
			float x = float.Parse(image.GetAttribute("x"), CultureInfo.InvariantCulture);
			float y = float.Parse(image.GetAttribute("y"), CultureInfo.InvariantCulture);
			float w = float.Parse(image.GetAttribute("w"), CultureInfo.InvariantCulture);
			float h = float.Parse(image.GetAttribute("h"), CultureInfo.InvariantCulture);

			TextureMapping mapping = new TextureMapping();
			mapping.m_Name = image.GetAttribute("name");
			mapping.m_TexturePageRef = page;
			// Texture v runs bottom-up, the rectangles top-down.
			mapping.m_UVRange = new Vector4(x / width, 1.0f - (y + h) / height, w / width, h / height);
			mapping.m_ImageSourceSize = new Vector2(w, h);
			m_Mappings[mapping.m_Name] = mapping;
		}
	}

	private TexturePage CreatePage(string name, Texture texture)
	{
		TexturePage page = new TexturePage();
		page.m_Name = name;
		page.m_Texture = texture;
		page.m_Material = new Material(Shader.Find(SPRITE_SHADER));
		page.m_Material.SetTexture("_MainTex", texture);
		return page;
	}
}
