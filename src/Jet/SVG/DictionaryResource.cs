using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// A phrase dictionary: phrase tag to text, read from XML of the form
	/// &lt;Dictionary&gt;&lt;Phrase tag="TAG"&gt;text&lt;/Phrase&gt;&lt;/Dictionary&gt;.
	/// </summary>
	public class DictionaryResource
	{
		private Dictionary<string, string> m_Phrases = new Dictionary<string, string>();

		/// <summary>
		/// The path is a resource path; an ".xml" extension is dropped.
		/// </summary>
		public bool Load(string path)
		{
			if (path.EndsWith(".xml"))
			{
				path = path.Substring(0, path.Length - 4);
			}
			TextAsset asset = PlatformUtils.LoadResource(path, typeof(TextAsset)) as TextAsset;
			if (asset == null)
			{
				Debug.LogError("DictionaryResource: could not load " + path);
				return false;
			}
			return LoadFromData(asset.text);
		}

		public bool LoadFromData(string data)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			try
			{
				document.LoadXml(data);
			}
			catch (XmlException e)
			{
				Debug.LogError("DictionaryResource: " + e.Message);
				return false;
			}
			m_Phrases.Clear();
			foreach (XmlElement phrase in document.DocumentElement.GetElementsByTagName("Phrase"))
			{
				m_Phrases[phrase.GetAttribute("tag")] = phrase.InnerText;
			}
			return true;
		}

		/// <summary>
		/// Null when the tag is not in the dictionary.
		/// </summary>
		public string GetPhrase(string tag)
		{
			string phrase;
			return tag != null && m_Phrases.TryGetValue(tag, out phrase) ? phrase : null;
		}
	}
}
