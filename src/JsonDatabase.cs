/*
 * Holds a JSON object parsed from text or a text asset; each load replaces the root, which GetRoot
 * exposes for direct queries.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class JsonDatabase
{
	private JObject m_Data = new JObject();

	public void LoadFromData(string data)
	{
		// Parse throws on text that is not a JSON object, so the previous root stays in place.
		m_Data = JObject.Parse(data);
	}

	public void LoadFromAssetPath(string path)
	{
		TextAsset textAsset = (TextAsset)PlatformUtils.LoadResource(path, typeof(TextAsset));
		LoadFromData(textAsset.text);
	}

	public void LoadFromAsset(TextAsset data)
	{
		LoadFromData(data.text);
	}

	public JObject GetRoot()
	{
		return m_Data;
	}
}
