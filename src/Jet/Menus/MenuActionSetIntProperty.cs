using System.Reflection;
using UnityEngine;

namespace Jet.Menus
{
	/// <summary>
	/// "SetIntProperty( Property, value )": sets an int property of the menu vars, e.g.
	/// "SetIntProperty( MenuEvent, 102 )" raises menu event 102.
	/// </summary>
	internal class MenuActionSetIntProperty : MenuAction
	{
		private PropertyInfo m_Property;

		private int m_Value;

		public MenuActionSetIntProperty()
		{
		}

		public override void Initialize()
		{
			Debug.Assert(m_ParamList.Count == 2, "MenuActionSetIntProperty - Incorrect number of params");

			m_Property = typeof(MenuVars).GetProperty(m_ParamList[0]);
			m_Value = int.Parse(m_ParamList[1]);
		}

		public override void RunAction(int playerID, int padID)
		{
			if (m_Property == null)
			{
				Initialize();
			}
			m_Property.SetValue(MenuRoot.Instance().GetMenuVars(), m_Value, null);
		}
	}
}
