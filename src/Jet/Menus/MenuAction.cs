using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Jet.Menus
{
	/// <summary>
	/// What a menu option does when pressed, made from the action text of its markup:
	/// "Name( param, param... )" picks the registered MenuAction&lt;Name&gt; class and hands it the
	/// parameters; a bare number n is short for "SetIntProperty( MenuEvent, n )", which writes n into
	/// MenuVars.MenuEvent for the layer's Process to read.
	/// </summary>
	public class MenuAction
	{
		public List<string> m_ParamList = new List<string>();

		public MenuLayer m_Layer;

		protected string m_Name = string.Empty;

		private static Dictionary<string, Type> s_Actions = null;

		public MenuAction()
		{
		}

		/// <summary>
		/// The action text as written in the markup, so an actionlist reference finds an action by
		/// the same text.
		/// </summary>
		public string GetName()
		{
			return m_Name;
		}

		/// <summary>
		/// Registers every MenuAction subclass of this assembly whose class name is "MenuAction"
		/// followed by the action name, e.g. MenuActionPlaySubAnimation as "PlaySubAnimation".
		/// </summary>
		public static void RegisterActions()
		{
			s_Actions = new Dictionary<string, Type>();
			foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
			{
				if (type.IsSubclassOf(typeof(MenuAction)) && type.Name.StartsWith("MenuAction") && type.Name.Length > "MenuAction".Length)
				{
					s_Actions[type.Name.Substring("MenuAction".Length)] = type;
				}
			}
		}

		/// <summary>
		/// An unknown action name gives a MenuAction that does nothing (and logs an error), so the
		/// option still loads.
		/// </summary>
		public static MenuAction CreateMenuAction(string text, MenuLayer layer)
		{
			if (s_Actions == null)
			{
				RegisterActions();
			}

			string name = text.Trim();
			List<string> paramList = new List<string>();

			int value;
			if (int.TryParse(name, out value))
			{
				name = "SetIntProperty";
				paramList.Add("MenuEvent");
				paramList.Add(value.ToString());
			}
			else
			{
				int open = name.IndexOf('(');
				if (open >= 0)
				{
					int close = name.LastIndexOf(')');
					string paramText = close > open ? name.Substring(open + 1, close - open - 1) : name.Substring(open + 1);
					name = name.Substring(0, open).Trim();
					foreach (string param in paramText.Split(','))
					{
						if (param.Trim().Length > 0)
						{
							paramList.Add(param.Trim());
						}
					}
				}
			}

			MenuAction action;
			Type type;
			if (s_Actions.TryGetValue(name, out type))
			{
				action = (MenuAction)Activator.CreateInstance(type, true);
			}
			else
			{
				Debug.LogError("MenuAction::CreateMenuAction - unknown action " + text);
				action = new MenuAction();
			}

			action.m_Name = text;
			action.m_ParamList = paramList;
			action.m_Layer = layer;
			return action;
		}

		public virtual void Initialize()
		{
		}

		public virtual void RunAction(int playerID, int padID)
		{
		}
	}
}
