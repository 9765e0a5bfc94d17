/*
 * Bare message-box popup whose overrides defer to the base class. Process reads the shared menu
 * event only while focused, but no event code is handled, so the event is neither acted on nor
 * cleared.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerTemplatePopup : MenuLayerMessageBox
{
	public override bool Instance()
	{
		bool Ret = base.Instance();
		return Ret;
	}

	public override void EnterPage()
	{
		base.EnterPage();
	}
	
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action)) return false;
	
		return true;
	}
	
	public override bool Animate()
	{
		bool Ret = base.Animate();
		return Ret;
	}

	public override void Process()
	{
		base.Process();
		if(!HasFocus()) return;
	
		int Event = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if(Event != (int)eMenuEvent.eEvent_None)
		{
			switch(Event)
			{
				
			}
		}

	}
	
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
