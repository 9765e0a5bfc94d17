/*
 * Static helpers that walk an XmlElement's children or following siblings and return the first
 * element node, optionally one matching a name, or null when none is found. Text, comment and
 * other non-element nodes are skipped on the way.
 */
using System.Xml;

namespace Jet.Menus
{
	internal class XMLHelper
	{
		public XMLHelper ()
	{
		}

		public static XmlElement FindChildElement(XmlElement root, string child)
		{
			for(XmlNode node = root.FirstChild; null != node; node = node.NextSibling)
			{
				if (node.Name == child && node.NodeType == XmlNodeType.Element)
				{
					return node as XmlElement;
				}	
			}

			return null;
		}

		public static XmlElement FirstChildElement(XmlElement root)
		{
			for(XmlNode node = root.FirstChild; null != node; node = node.NextSibling)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					return node as XmlElement;
				}	
			}

			return null;
		}

		public static XmlElement FindNextSiblingElement(XmlElement root, string name)
		{
			for(XmlNode node = root.NextSibling; null != node; node = node.NextSibling)
			{
				if (node.Name == name && node.NodeType == XmlNodeType.Element)
				{
					return node as XmlElement;
				}	
			}

			return null;
		}

		public static XmlElement NextSiblingElement(XmlElement root)
		{
			for(XmlNode node = root.NextSibling; null != node; node = node.NextSibling)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					return node as XmlElement;
				}	
			}

			return null;
		}

		public static string GetInnerText(XmlElement root)
		{
			string text = root.InnerText;
			if (null != text)
			{
				// Only newlines, carriage returns and tabs are trimmed, so spaces remain: "\n
				// Play\t" gives "  Play".
				char[] whitespace = new char[] { '\n', '\r', '\t'};
				text = text.TrimStart(whitespace);
				text = text.TrimEnd(whitespace);
				return text;	
			}

			return null;
		}
	}
}
