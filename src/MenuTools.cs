/*
 * Formats integers as text through one shared SVGText; the constructor registers the first
 * instance in s_MenuTools and logs an error for any later one.
 */
using UnityEngine;
using Jet.SVG;



public class MenuTools {
	
	public static MenuTools s_MenuTools;
	
	private SVGText m_SVGText = new SVGText();
	
	
	public MenuTools()
	{
		if(s_MenuTools != null )
		{
			Jet.Debug.LogError("s_MenuTools is not null!");	
		}
		else
		{
			s_MenuTools = this;	
		}
	}
	
	
	public string GetFormattedNumber(int number , SVGTextNumberFormat format)
	{
		m_SVGText.SetNumber(number,format);
		string text = new  string(m_SVGText.GetText().ToCharArray());
		return text;
	}
}
